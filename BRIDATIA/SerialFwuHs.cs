/*
 * Plain holder of a package size and five text fields, the text ones starting as empty strings.
 */
using System;

namespace BRIDATIA
{
    public class SerialFwuHS
    {
        public ushort iPackageSize;
        public string sManufacturer = "";
        public string sProduct = "";
        public string LinkDate = "";
        public string Version = "";
        public string Branch = "";
    }
}
