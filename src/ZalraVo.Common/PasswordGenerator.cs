using System;
namespace ZalraVo.Common {
    /// <summary>
    /// Flags, so Required | AllowMultiple (3) is a valid combination.
    /// </summary>
    [System.Flags]
    public enum AttributeOptions : int {

        /// <summary>
        /// The attribute is required.
        /// </summary>
        Required = 1,

        /// <summary>
        /// The attribute is mulitple.
        /// </summary>
        AllowMultiple = 2,
    }
    /// <summary>
    /// Not a flags enum: AlphaNumeric is 3, the same as Alpha | Numeric, while AlphaNumericSpecial
    /// is a separate value 4.
    /// </summary>
    public enum RandomPasswordOptions : int {

        // Summary:
        //     Can have letter only a-z A-Z
        Alpha = 0x1,
        //
        // Summary:
        //     Can have number only 0-9
        Numeric = 0x2,
        //
        // Summary:
        //     Can have letter and number a-z A-Z 0-9
        AlphaNumeric = 0x3,
        //
        // Summary:
        //     Can have letter and number and special character a-z A-Z 0-9 !@#$%^&*()_+
        AlphaNumericSpecial = 0x4,
    }
}
