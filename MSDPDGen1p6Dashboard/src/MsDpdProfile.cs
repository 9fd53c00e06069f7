/*
 * Holds a pair of name strings and exposes each as an XML attribute, so an XmlSerializer writes an
 * instance as a single element carrying both values.
 */
using System.Resources;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace MSDPDGen1p6Dashboard
{
    public class MsDpdProfile
    {
        // Fields
        private string _adcName;
        private string _cfgName;

        // Methods
        public MsDpdProfile()
        {
            this._adcName = "";
            this._cfgName = "";
        }

        public MsDpdProfile(string adcName, string cfgName)
        {
            this._adcName = adcName;
            this._cfgName = cfgName;
        }

        // Properties
        [XmlAttribute]
        public string AdcName
        {
            get
            {
                return this._adcName;
            }
            set
            {
                this._adcName = value;
            }
        }

        [XmlAttribute]
        public string CfgName
        {
            get
            {
                return this._cfgName;
            }
            set
            {
                this._cfgName = value;
            }
        }
    }

}
