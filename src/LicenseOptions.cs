/*
 * Holds one license's feature switches, license number, time byte and major version, and converts
 * them to and from a 64-bit BitArray64. ToBitArray64 packs the number at position 0, a 16-bit word
 * of twelve flags at 16, the other switches and the two bytes from 32 to 55, and a checksum byte
 * from GetChecksum at 56. The BitArray64 constructor reads the same positions back and, unless
 * told not to, recomputes the checksum from the decoded values and throws on a mismatch. Several
 * properties share a backing field, and the string indexer and Options reach the bool properties
 * by name through reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace LisensGen
{
    /// <summary>
    /// The fixed Guid gives the COM class a stable identity, and ClassInterfaceType.None means COM
    /// clients see only the members of ILicenseOptions.
    /// </summary>
    [Guid("C776B18B-B2EE-4850-850F-8016DD7F6716")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class LicenseOptions : ILicenseOptions
    {
        /// <summary>
        /// Encoded in positions 0 to 15.
        /// </summary>
        private UInt16 _LicenseNo;
        private bool _LoquendoSpeechEnglishNorwegian;
        private bool _SpeechWhileTyping;
        private bool _Predict;
        private bool _Correct;
        private bool _Reader;
        private bool _LHSPSpeech;
        private bool _SAPISupport;
        private bool _dictionaryNbNN;
        private bool _dictionaryNorEng;
        private bool _dictionaryNorGer;
        private bool _dictionaryNorFra;
        private bool _dictionaryNorSpa;
        private bool _dictionaryNorIta;
        private bool _LoquendoSpeechGerman;
        private bool _LoquendoSpeechFrench;
        private bool _LoquendoSpeechSpanish;
        private bool _lingdysSpanish = false;
        private bool _lingdysFrench = false;
        private bool _dictationTool = false;


        private bool _NormediaETaleboka = false;

        /// <summary>
        /// Each byte takes eight positions: Time from 38 and MajorVersion from 46.
        /// </summary>
        private byte _MajorVersion;
        private byte _Time;

        public UInt16 LicenseNo
        {
            get { return _LicenseNo; }
            set { _LicenseNo = value; }
        }

        public bool LoquendoSpeechEnglishNorwegian
        {
            get
            {
                return _LoquendoSpeechEnglishNorwegian;
            }
            set
            {
                _LoquendoSpeechEnglishNorwegian = value;
            }
        }

        public bool SpeechWhileTyping
        {
            get
            {
                return _SpeechWhileTyping;
            }
            set
            {
                _SpeechWhileTyping = value;
            }
        }

        public bool Predict
        {
            get
            {
                return _Predict;
            }
            set
            {
                _Predict = value;
            }
        }

        public bool Correct
        {
            get
            {
                return _Correct;
            }
            set
            {
                _Correct = value;
            }
        }

        public bool Reader
        {
            get
            {
                return _Reader;
            }
            set
            {
                _Reader = value;
            }
        }

        public bool LHSPSpeech
        {
            get
            {
                return _LHSPSpeech;
            }
            set
            {
                _LHSPSpeech = value;
            }
        }

        public bool SAPISupport
        {
            get
            {
                return _SAPISupport;
            }
            set
            {
                _SAPISupport = value;
            }
        }
 
        /// <summary>
        /// LingdysTysk reads and writes _SAPISupport, so it always equals SAPISupport and is
        /// encoded at position 36.
        /// </summary>
        public bool LingdysTysk
        {
            get
            {
                return _SAPISupport;
            }
            set
            {
                _SAPISupport = value;
            }
        }

        public bool LingdysSpanish
        {
            get
            {
                return _lingdysSpanish;
            }
            set
            {
                _lingdysSpanish = value;
            }
        }
   
        public bool LingdysFrench
        {
            get
            {
                return _lingdysFrench;
            }
            set
            {
                _lingdysFrench = value;
            }
        }

        /// <summary>
        /// Lingright and DictationTool share _dictationTool, so both are stored at position 54.
        /// </summary>
        public bool Lingright
        {
            get
            {
                return _dictationTool;
            }
            set
            {
                _dictationTool = value;
            }
        }

        public bool DictationTool
        {
            get { return _dictationTool; }
            set { _dictationTool = value; }
        }
          
        public byte Time
        {
            get
            {
                return _Time;
            }
            set
            {
                _Time = value;
            }
        }

        public byte MajorVersion
        {
            get
            {
                return _MajorVersion;
            }
            set
            {
                _MajorVersion = value;
            }
        }

        public bool DictionaryNbNN
        {
            get
            {
                return _dictionaryNbNN;
            }
            set
            {
                _dictionaryNbNN = value;
            }
        }

        public bool DictionaryNorEng
        {
            get
            {
                return _dictionaryNorEng;
            }
            set
            {
                _dictionaryNorEng = value;
            }
        }

        public bool DictionaryNorGer
        {
            get
            {
                return _dictionaryNorGer;
            }
            set
            {
                _dictionaryNorGer = value;
            }
        }

        public bool DictionaryNorFra
        {
            get
            {
                return _dictionaryNorFra;
            }
            set
            {
                _dictionaryNorFra = value;
            }
        }

        public bool DictionaryNorSpa
        {
            get
            {
                return _dictionaryNorSpa;
            }
            set
            {
                _dictionaryNorSpa = value;
            }
        }

        /// <summary>
        /// Lingdys shares _dictionaryNorIta with DictionaryNorIta, so setting either sets flag
        /// value 0x80, decoded from position 24.
        /// </summary>
        public bool Lingdys
        {
            get
            {
                return _dictionaryNorIta;
            }
            set
            {
                _dictionaryNorIta = value;
            }
        }

        public bool DictionaryNorIta
        {
            get
            {
                return _dictionaryNorIta;
            }
            set
            {
                _dictionaryNorIta = value;
            }
        }

        public bool LoquendoSpeechGerman
        {
            get
            {
                return _LoquendoSpeechGerman;
            }
            set
            {
                _LoquendoSpeechGerman = value;
            }
        }

        public bool LoquendoSpeechFrench
        {
            get
            {
                return _LoquendoSpeechFrench;
            }
            set
            {
                _LoquendoSpeechFrench = value;
            }
        }

        public bool LoquendoSpeechSpanish
        {
            get
            {
                return _LoquendoSpeechSpanish;
            }
            set
            {
                _LoquendoSpeechSpanish = value;
            }
        }

        public bool NormediaETaleboka
        {
            get { return _NormediaETaleboka; }
            set { _NormediaETaleboka = value; }
        }

        /// <summary>
        /// Leaves every switch false and every number zero, so IsNullLicense returns true.
        /// </summary>
        public LicenseOptions()
        {
        }

        /// <summary>
        /// Always verifies the checksum and throws ArgumentException if it does not match.
        /// </summary>
        public LicenseOptions(BitArray64 PopulateFrom)
            : this(PopulateFrom, true)
        {
        }

        /// <summary>
        /// Every field must be assigned before the checksum test, because GetChecksum reads the
        /// decoded properties rather than the raw bits.
        /// </summary>
        public LicenseOptions(BitArray64 PopulateFrom, bool verifyChecksum)
        {
            _LicenseNo = PopulateFrom.GetValueAsUInt16(0);

            // Positions 20 to 31 hold the flag word that ToBitArray64 writes at 16. The pairs here
            // put flag value 1 (SpeechWhileTyping) at 31 and 0x800 (NormediaETaleboka) at 20, so
            // this list and the flag sums must change together. Positions 16 to 19 are not read.
            _NormediaETaleboka = PopulateFrom.GetValueAsBool(20);
            _LoquendoSpeechSpanish = PopulateFrom.GetValueAsBool(21);
            _LoquendoSpeechFrench = PopulateFrom.GetValueAsBool(22);
            _LoquendoSpeechGerman = PopulateFrom.GetValueAsBool(23);
            _dictionaryNorIta = PopulateFrom.GetValueAsBool(24);
            _dictionaryNorSpa = PopulateFrom.GetValueAsBool(25);
            _dictionaryNorFra = PopulateFrom.GetValueAsBool(26);
            _dictionaryNorGer = PopulateFrom.GetValueAsBool(27);
            _dictionaryNorEng = PopulateFrom.GetValueAsBool(28);
            _dictionaryNbNN = PopulateFrom.GetValueAsBool(29);
            _LoquendoSpeechEnglishNorwegian = PopulateFrom.GetValueAsBool(30);
            _SpeechWhileTyping = PopulateFrom.GetValueAsBool(31);
            _Predict = PopulateFrom.GetValueAsBool(32);
            _Correct = PopulateFrom.GetValueAsBool(33);
            _Reader = PopulateFrom.GetValueAsBool(34);
            _LHSPSpeech = PopulateFrom.GetValueAsBool(35);
            _SAPISupport = PopulateFrom.GetValueAsBool(36);
            _lingdysSpanish = PopulateFrom.GetValueAsBool(37); 
            _Time = PopulateFrom.GetValueAsByte(38);
            _MajorVersion = PopulateFrom.GetValueAsByte(46);
            _dictationTool = PopulateFrom.GetValueAsBool(54);
            _lingdysFrench = PopulateFrom.GetValueAsBool(55);

            // Passing false lets a caller decode an array whose byte at 56 does not match.
            if (verifyChecksum)
            {
                byte calcedChecksum;
                byte checksum = PopulateFrom.GetValueAsByte(56);
                if ((calcedChecksum = GetChecksum()) != checksum)
                    throw new ArgumentException("Invalid checksum!");
            }
        }

        public byte GetChecksum()
        {
            // For the moment I'll settle for something rough
            UInt16 flags = 0;
            // The weights 1 and 10 differ from the 2 used in ToBitArray64, so flags here is 0, 1,
            // 10 or 11. The dictionaries, the other Loquendo languages, NormediaETaleboka,
            // DictationTool and LingdysFrench never enter the checksum, so changing them keeps an
            // existing checksum valid.
            flags += (UInt16)(SpeechWhileTyping ? 1 : 0);
            flags += (UInt16)(LoquendoSpeechEnglishNorwegian ? 10 : 0);

            // Numbers join in decimal and bools as "True" or "False". For example,
            // SpeechWhileTyping and Predict set, LicenseNo 42, Time 3 and MajorVersion 2 give
            // "142TrueFalseFalseFalseFalseFalse32".
            string calcme = flags.ToString() + LicenseNo.ToString() +
                Predict + Correct + Reader + LHSPSpeech + SAPISupport + LingdysSpanish + Time + MajorVersion;
            int full = LisensGen.GetHashCode(calcme);

            uint chksum = (uint)full;

            // The byte cast keeps only the low eight bits of the hash, so 0x12345678 gives 0x78.
            return (byte)chksum;
        }

        public BitArray64 ToBitArray64(bool includeChecksum = true)
        {
            // Each switch adds a distinct power of two, so += acts as a bitwise OR. Bits 12 to 15
            // of the word are never set.
            UInt16 flags = 0;
            flags += (UInt16)(SpeechWhileTyping ? 1 : 0);
            flags += (UInt16)(LoquendoSpeechEnglishNorwegian ? 2 : 0);
            flags += (UInt16)(DictionaryNbNN ? 4 : 0);
            flags += (UInt16)(NormediaETaleboka ? (0x1 << 11) : 0);
            flags += (UInt16)(LoquendoSpeechSpanish ? (0x1 << 10) : 0);
            flags += (UInt16)(LoquendoSpeechFrench ? (0x1 << 9) : 0);
            flags += (UInt16)(LoquendoSpeechGerman ? (0x1 << 8) : 0);
            flags += (UInt16)(DictionaryNorIta ? (0x1 << 7) : 0);
            flags += (UInt16)(DictionaryNorSpa ? (0x1 << 6) : 0);
            flags += (UInt16)(DictionaryNorFra ? (0x1 << 5) : 0);
            flags += (UInt16)(DictionaryNorGer ? (0x1 << 4) : 0);
            flags += (UInt16)(DictionaryNorEng ? (0x1 << 3) : 0);

            BitArray64 ba64 = new BitArray64();
            // The license number fills positions 0 to 15 and the flag word fills 16 to 31.
            ba64.SetValues(LicenseNo, 0);
            ba64.SetValues(flags, 16);
            ba64.SetValues(Predict, 32);
            ba64.SetValues(Correct, 33);
            ba64.SetValues(Reader, 34);
            ba64.SetValues(LHSPSpeech, 35);
            ba64.SetValues(SAPISupport, 36);
            ba64.SetValues(LingdysSpanish, 37);

            ba64.SetValues(Time, 38);
            ba64.SetValues(MajorVersion, 46);
            ba64.SetValues(DictationTool, 54);
            ba64.SetValues(LingdysFrench, 55);
            // The checksum is computed from the current properties and written on every call, so
            // the array passes the constructor's check.
            ba64.SetValues(GetChecksum(), 56);
            
            return ba64;
        }

        /// <summary>
        /// Returns true when positions 16 to 37 are all clear, which covers the flag word and
        /// Predict through LingdysSpanish. The license number, Time, MajorVersion, DictationTool,
        /// LingdysFrench and the checksum are ignored, so a license with only DictationTool set
        /// counts as null.
        /// </summary>
        public bool IsNullLicense()
        {
            BitArray64 ba64 = ToBitArray64();
            for (byte i = 16; i < 38; i++)
            {
                if (ba64.GetValueAsBool(i))
                {
                    return false;
                }
            }
            return true;
        } 

        /// <summary>
        /// Looks up a public property by exact, case-sensitive name. The getter returns false for
        /// an unknown name, and unboxing to bool throws InvalidCastException when the name is a
        /// non-bool property such as LicenseNo. The setter throws ArgumentException for an unknown
        /// name, and setting an alias changes its shared field.
        /// </summary>
        public bool this[string key]{
            get
            {
                PropertyInfo[] properties = GetType().GetProperties();
                for (int i = 0; i < properties.Length; i++)
                {
                    PropertyInfo p = properties[i];
                    if (p.Name == key)
                        return (bool) p.GetValue(this);
                }

                return false;
            }
            set
            {
                PropertyInfo[] properties = GetType().GetProperties();
                for (int i = 0; i < properties.Length; i++)
                {
                    PropertyInfo p = properties[i];
                    if(p.Name == key)
                    {
                        p.SetValue(this, value);
                        return;
                    }
                }
                throw new ArgumentException("Property not found", key);
            }
        }

        /// <summary>
        /// Returns the names of bool properties that are true, or of all of them when all is set.
        /// Aliases are listed separately, so a set SAPISupport also yields LingdysTysk. The order
        /// follows GetProperties, which does not guarantee any particular order.
        /// </summary>
        public string[] Options(bool all = false)
        {
            List<string> options = new List<string>();

            foreach (var p in this.GetType().GetProperties())
            {
                if (p.PropertyType != typeof(bool))
                    continue;
                // Reading the indexer through GetValue without an index argument would throw
                // TargetParameterCountException.
                if (p.Name == "Item") // the indexer
                    continue;

                bool val = (bool) p.GetValue(this);
                
                if(all || val)
                    options.Add(p.Name);
            }
            return options.ToArray();
        }
    }
}
