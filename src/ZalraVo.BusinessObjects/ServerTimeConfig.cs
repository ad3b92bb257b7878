/*
 * Holds one working-hours flag per hour of the week, 168 slots, and a Clone that copies them into
 * a new array so the copy and the source never share storage.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class ServerTimeConfig : IExtensibleDataObject
    {
        [DataMember]
        public bool[] ServerWorkHours;
        [NonSerialized]
        ExtensionDataObject theData;

        public ServerTimeConfig()
        {
            // The slot for a given hour of a given day is day * 24 + hour, for example day 2 hour
            // 5 is slot 53. Clone and any reader must use this same layout.
            ServerWorkHours = new bool[168];
            for (int i = 0; i < 7; i++)
                for (int j = 0; j < 24; j++)
                    ServerWorkHours[i * 24 + j] = false;
        }

        public ServerTimeConfig Clone()
        {
            ServerTimeConfig newobj = new ServerTimeConfig();
            for (int i = 0; i < 7; i++)
                for (int j = 0; j < 24; j++)
                    newobj.ServerWorkHours[i * 24 + j] = ServerWorkHours[i * 24 + j];

            return newobj;
        }

        public virtual ExtensionDataObject ExtensionData { get { return theData; } set { theData = value; } }
    }
}
