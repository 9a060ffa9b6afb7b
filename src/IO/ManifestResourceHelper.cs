using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Dalrotix.Common.IO
{
    public static class ManifestResourceHelper
    {
		/// <summary>
		/// Gets the contents of a manifest resource file as a string
		/// </summary>
		public static string GetManifestResourceString(this Assembly assembly, string fullName, Encoding encoding = null)
		{
			encoding ??= Encoding.UTF8;
			
			using var resourceStream = assembly.GetManifestResourceStream(fullName)
				?? throw new ArgumentException("Unable to load Resource " + fullName + ". Check test project", nameof(fullName));
			
			using var sr = new StreamReader(resourceStream, encoding);
			return sr.ReadToEnd();
		}
	}
}
