using System;
using System.IO;
using Xunit;

namespace LisensGen.Tests
{
	/// <summary>
	/// One test a job, as a caller issues, reads, checks, merges and saves keys.
	/// </summary>
	public class LisensGenTests
	{
		private const string Owner = "Kari Nordmann";
		private const string OtherOwner = "Ola Nordmann";
		private readonly LisensGen gen = new LisensGen();
		private readonly LisensValidator validator = new LisensValidator();

		private string Issue(string owner, byte majorVersion, byte time, params string[] options)
		{
			LicenseOptions lo = new LicenseOptions();
			lo.LicenseNo = 4711;
			lo.MajorVersion = majorVersion;
			lo.Time = time;
			foreach(string option in options) lo[option] = true;
			return gen.GetLicenseKey(owner, lo);
		}

		#region ISSUE AND READ
		[Fact]
		public void LicenseOptionsKeyReadsBack()
		{
			string key = Issue(Owner, 2, 30, "NormediaETaleboka", "DictionaryNorEng", "LingdysSpanish", "LingdysFrench");

			Assert.Equal(13, key.Length);
			Assert.False(gen.IsNewVersion(Owner, key));
			LicenseOptions fromGen = (LicenseOptions)gen.PopulateFromLicenseKey(Owner, key);
			LicenseOptions fromValidator = validator.PopulateFromLicenseKey(Owner, key);
			foreach(LicenseOptions read in new[] { fromGen, fromValidator })
			{
				Assert.Equal(4711, read.LicenseNo);
				Assert.Equal(2, read.MajorVersion);
				Assert.Equal(30, read.Time);
				Assert.Equal(new[] { "LingdysSpanish", "LingdysFrench", "DictionaryNorEng", "NormediaETaleboka" }, read.Options(false));
			}
		}

		[Fact]
		public void LicenseOptionsExtKeyReadsBack()
		{
			string[] names = { "Alpha", "Beta", "Gamma" };
			LicenseOptionsExt ext = new LicenseOptionsExt(names);
			ext.LicenseNo = 12;
			ext.Time = 5;
			ext["Beta"] = true;
			ext["Gamma"] = true;
			string key = gen.GetLicenseKey(Owner, ext);

			Assert.True(gen.IsNewVersion(Owner, key));
			ILicenseOptions read = gen.PopulateFromLicenseKey(Owner, key, names);
			Assert.Equal(new[] { "Beta", "Gamma" }, read.Options(false));
			Assert.Equal(12, read.LicenseNo);
			Assert.Equal(5, read.Time);
		}

		[Fact]
		public void ReadingRejectsWrongOwnerShortOwnerAndMissingNames()
		{
			string key = Issue(Owner, 2, 0, "Predict");
			Assert.Equal("Invalid checksum!", Assert.Throws<ArgumentException>(() => validator.PopulateFromLicenseKey(OtherOwner, key)).Message);
			Assert.Throws<ArgumentException>(() => gen.PopulateFromLicenseKey("Ola", key));

			string extKey = gen.GetLicenseKey(Owner, new LicenseOptionsExt(new[] { "Alpha" }));
			Assert.Throws<ArgumentException>(() => gen.PopulateFromLicenseKey(Owner, extKey));
		}
		#endregion

		#region CHECK
		[Fact]
		public void CheckLicenseComparesMajorVersion()
		{
			string key = Issue(Owner, 2, 0);
			Assert.True(validator.CheckLicense(Owner, key, 2));
			Assert.True(validator.CheckLicense(Owner, Issue(Owner, 1, 0), 2));
			Assert.False(validator.CheckLicense(Owner, key, 3));
			Assert.False(validator.CheckLicense(OtherOwner, key, 2));
			Assert.False(validator.CheckLicense(Owner, "no key at all", 2));
		}

		[Fact]
		public void IsNotDemoAcceptsNoTimeOrSevenAndMore()
		{
			Assert.True(validator.IsNotDemo(Owner, Issue(Owner, 2, 0), 2));
			Assert.True(validator.IsNotDemo(Owner, Issue(Owner, 2, 7), 2));
			Assert.False(validator.IsNotDemo(Owner, Issue(Owner, 2, 3), 2));
		}

		[Fact]
		public void LHSPAndDictionaryNeedTheirOptionAndVersion()
		{
			string lhsp = Issue(Owner, 2, 0, "LHSPSpeech");
			string dictionary = Issue(Owner, 2, 0, "DictionaryNbNN");

			Assert.True(validator.LHSPLicensed(Owner, lhsp, 2));
			Assert.False(validator.LHSPLicensed(Owner, lhsp, 3));
			Assert.False(validator.LHSPLicensed(Owner, dictionary, 2));
			Assert.True(validator.DictionaryLicensed(Owner, dictionary, 2));
			Assert.False(validator.DictionaryLicensed(Owner, dictionary, 3));
			Assert.False(validator.DictionaryLicensed(Owner, lhsp, 2));
		}
		#endregion

		#region MERGE AND SAVE
		[Fact]
		public void MergeJoinsOptionsUnderFirstOwner()
		{
			string first = Issue(Owner, 2, 10, "Predict");
			string second = Issue(OtherOwner, 2, 20, "DictionaryNorEng", "LingdysFrench");
			string name, key;
			validator.MergeLicenseKeys(new[] { Owner, OtherOwner }, new[] { first, second }, out name, out key);

			Assert.Equal(Owner, name);
			LicenseOptions merged = validator.PopulateFromLicenseKey(name, key);
			Assert.Equal(new[] { "Predict", "LingdysFrench", "DictionaryNorEng" }, merged.Options(false));
			Assert.Equal(20, merged.Time);
		}

		[Fact]
		public void SaveLicenseWritesFileIntoFolderOnlyForValidKey()
		{
			string dest = Directory.CreateTempSubdirectory().FullName;
			string key = Issue(Owner, 2, 0);

			validator.SaveLicense(dest, OtherOwner, key, 2);
			Assert.False(File.Exists(Path.Combine(dest, "TPLic.lic")));
			validator.SaveLicense(dest, Owner, key, 2);
			Assert.Equal(new[] { Owner, key, "4711" }, File.ReadAllLines(Path.Combine(dest, "TPLic.lic")));
			Directory.Delete(dest, true);
		}
		#endregion

		#region OPTIONS BY NAME
		[Fact]
		public void OptionsByName()
		{
			LicenseOptions lo = new LicenseOptions();
			Assert.True(lo.IsNullLicense());
			lo["Reader"] = true;
			Assert.True(lo["Reader"]);
			Assert.False(lo["Correct"]);
			Assert.False(lo.IsNullLicense());
			Assert.Equal(new[] { "Reader" }, lo.Options(false));
			Assert.Contains("Correct", lo.Options(true));
			Assert.Throws<ArgumentException>(() => lo["NoSuchOption"] = true);

			LicenseOptionsExt ext = new LicenseOptionsExt(new[] { "Alpha", "Beta" });
			Assert.True(ext.IsNullLicense());
			ext["Beta"] = true;
			Assert.True(ext["Beta"]);
			Assert.False(ext.IsNullLicense());
			Assert.Equal(new[] { "Beta" }, ext.Options(false));
			Assert.Equal(new[] { "Alpha", "Beta" }, ext.Options(true));
		}
		#endregion
	}
}
