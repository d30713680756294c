/*
 * An immutable key for Firmware.Results that identifies a result by address, type and index.
 */
using FW_Upgrade_Tool.Resources;
using System;

namespace Fenvevo.Device.Controllers.FirmwareController
{
    public class FirmwareResultKey
    {
        private readonly string address;
        private readonly string type;
        private readonly int index;

        public FirmwareResultKey(
            string address, 
            string type, 
            int index)
        {
            this.address = address;
            this.type = type;
            this.index = index;
        }

        /// <summary>
        /// A failed cast or a null argument is caught and returns false. A null address or type in
        /// the other object also ends in false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                    var otherObject = (FirmwareResultKey)obj;
                    return otherObject.Address.Equals(address) &&
                           otherObject.type.Equals(type) &&
                           (otherObject.Index.Equals(Index));
            }
            catch (Exception)
            {
                    return false;
            }
        }

        public override int GetHashCode()
        {
                try
                {
                    // Index is left out of the hash. This stays consistent with Equals, because
                    // equal keys share type and address. A null type or address gives 0.
                    return type.GetHashCode() + address.GetHashCode();
                }
                catch (Exception)
                {
                        return 0;
                }
        }

        public string Address
        {
            get { return address; }
        }

        public string Type
        {
            get { return type; }
        }

        public int Index
        {
            get { return index; }
        }
    }
}
