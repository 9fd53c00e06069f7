/*
 * Describes model presets shaped for XmlSerializer. Each MsDpdModel holds names, a band center,
 * three switches, an array of Vcxo values with a default index, and an optional DoubleRangeRule.
 * The scalar settings serialize as XML attributes, while the array and the rule become child
 * elements, and the rule writes its own Min and Max attributes. MsDpdModelSerializer wraps an
 * array of such models, and GetModelList hands that array out as a separate list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using MSDPDGen1p6Dashboard.Validation;

namespace MSDPDGen1p6Dashboard
{
    public class MsDpdModel
    {
        #region Private member data

        private String _modelName;
        private String _vcoName;
        private Double _rfBandCenter;
        private Boolean _useLowerImage;
        private Boolean _bypassInvSinc;
        private Boolean _useLowerSideband;
        private Double[] _vcxoValues;
        private Int32 _defaultVcxoIndex;
        private DoubleRangeRule _adf4150RangeRule;

        #endregion

        #region Constructors and Interface

        /// <summary>
        /// The parameterless constructor lets XmlSerializer create instances. It fills in
        /// placeholder names, a single Vcxo value of 26.0 selected at index 0, and no range rule.
        /// </summary>
        public MsDpdModel()
            : this("(New Model)", "(Unknown VCO)", 0, false, false, false, new Double[] { 26.0 }, 0, null)
        { }

        public MsDpdModel(string modelName, string vcoName, double rfBandCenter, bool useLowerImage, bool useLowerSideband, bool bypassInvSinc, double[] vcxoValues, int defaultVcxoIndex, DoubleRangeRule adf4150RangeRule)
        {
            _modelName = modelName;
            _vcoName = vcoName;
            _rfBandCenter = rfBandCenter;
            _useLowerImage = useLowerImage;
            _bypassInvSinc = bypassInvSinc;
            _useLowerSideband = useLowerSideband;
            _vcxoValues = vcxoValues;
            // An index past the end of the array falls back to 0. With three values, index 5
            // becomes 0 while index 2 is kept. A null array throws here.
            _defaultVcxoIndex = _vcxoValues.Length > defaultVcxoIndex ? defaultVcxoIndex : 0;
            _adf4150RangeRule = adf4150RangeRule;
        }

        #endregion

        #region Properties

        [XmlAttribute]
        public String ModelName { get { return _modelName; } set { _modelName = value; } }
        [XmlAttribute]
        public String VcoName { get { return _vcoName; } set { _vcoName = value; } }
        [XmlAttribute]
        public Double RFBandCenter { get { return _rfBandCenter; } set { _rfBandCenter = value; } }
        [XmlAttribute]
        public Boolean UseLowerImage { get { return _useLowerImage; } set { _useLowerImage = value; } }
        [XmlAttribute]
        public Boolean BypassInvSinc { get { return _bypassInvSinc; } set { _bypassInvSinc = value; } }
        [XmlAttribute]
        public Boolean UseLowerSideband { get { return _useLowerSideband; } set { _useLowerSideband = value; } }
        public Double[] VcxoValues { get { return _vcxoValues; } set { _vcxoValues = value; } }
        [XmlAttribute]
        public Int32 DefaultVcxoIndex { get { return _defaultVcxoIndex; } set { _defaultVcxoIndex = value; } }
        public DoubleRangeRule ADF4150RangeRule { get { return _adf4150RangeRule; } set { _adf4150RangeRule = value; } }

        /// <summary>
        /// Builds two lines of tooltip text. When a range rule is present, a third line is added
        /// with its bounds shown as "[Min, Max]".
        /// </summary>
        public string ToolTip
        {
            get
            {
                if (_adf4150RangeRule != null)
                    return string.Format("Model: {0}\nVCO: {1}\nADF4150 Frequency Range: [{2}, {3}]", _modelName, _vcoName, _adf4150RangeRule.Min, _adf4150RangeRule.Max);
                else
                    return string.Format("Model: {0}\nVCO: {1}", _modelName, _vcoName);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a new list copied from the array, so adding or removing items leaves the model's
        /// array unchanged. A null array makes the List constructor throw.
        /// </summary>
        public List<Double> GetVcxoValueList()
        {
            return new List<Double>(_vcxoValues);
        }

        #endregion
    }

    public class MsDpdModelSerializer
    {
        #region Private Member Data

        private MsDpdModel[] _models;

        #endregion

        #region Constructors and Interface

        public MsDpdModelSerializer()
        {
            _models = null;
        }

        #endregion

        #region Properties

        public MsDpdModel[] Models
        {
            get { return _models; }
            set { _models = value; }
        }

        #endregion

        #region Public Methods

        public List<MsDpdModel> GetModelList()
        {
            // Returns a copy, as GetVcxoValueList does. It throws if Models is still the null the
            // constructor leaves.
            return new List<MsDpdModel>(_models);
        }

        #endregion
    }
}
