/*
 * Checks WCF user name and password credentials against the fixed values exposed by the two static
 * properties, throwing when they do not match.
 */
using System;
using System.IdentityModel.Selectors;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace ZalraVo.Common.WCF
{
    public class CustomUserNameValidator : UserNamePasswordValidator
    {
        public static string CustomUserName
        {
            get { return @"<USERNAME>"; }
        }

        public static string CustomPassword
        {
            get { return @"<PASSWORD>"; }
        }

        /// <summary>
        /// A null in either argument throws ArgumentNullException. Both strings must equal their
        /// property values exactly, compared ordinally and case-sensitively, or ArgumentException
        /// is thrown.
        /// </summary>
        public override void Validate(string userName, string password)
        {
            if (userName == null || password == null)
            {
                throw new ArgumentNullException();
            }

            if (userName != CustomUserName || password != CustomPassword)
            {
                throw new ArgumentException(@"Invalid user name or password!");
            }
        }
    }
}
