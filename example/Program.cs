using System;
using System.IO;

namespace LisensGen.Example
{
	/// <summary>
	/// Issues a key for an owner with the named options, checks it and saves its licence file.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if(args.Length < 2)
			{
				Console.WriteLine("usage: example <owner> <folder> <option>...");
				return 1;
			}
			string owner = args[0];
			string folder = args[1];

			try
			{
				LicenseOptions options = new LicenseOptions();
				options.LicenseNo = 1;
				options.MajorVersion = 2;
				for(int i = 2; i < args.Length; i++) options[args[i]] = true;

				string key = new LisensGen().GetLicenseKey(owner, options);
				LisensValidator validator = new LisensValidator();
				LicenseOptions read = validator.PopulateFromLicenseKey(owner, key);

				Console.WriteLine("Key: " + key);
				Console.WriteLine("Options: " + string.Join(", ", read.Options(false)));
				Console.WriteLine("CheckLicense(2): " + validator.CheckLicense(owner, key, 2));
				Console.WriteLine("IsNotDemo(2): " + validator.IsNotDemo(owner, key, 2));

				Directory.CreateDirectory(folder);
				validator.SaveLicense(folder, owner, key, 2);
				Console.WriteLine("Licence file: " + Path.Combine(folder, "TPLic.lic"));
				return 0;
			}
			catch(ArgumentException ex)
			{
				Console.WriteLine(ex.Message);
				return 1;
			}
		}
	}
}
