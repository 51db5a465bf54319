using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Paper.Utilities;
using Xunit;

namespace Tests.Paper
{
	/// <summary>
	/// The pen colour mapping file that ColorConverterHelper names pen colours from: a ColorMapping.xml in the
	/// common application data folder, read once per process. Under Mono the helper's Windows folder name
	/// (backslashes) is one oddly named folder, and it writes its defaults beside that folder rather than in it, so
	/// they are never read back there; the fixture puts the file where the helper reads it, as on Windows.
	/// </summary>
	public class ColorMappingFile : IDisposable
	{
		private readonly string _folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\galrotix\Paper2.0\ColorMappings";
		private readonly bool _folderExisted;

		public ColorMappingFile()
		{
			_folderExisted = Directory.Exists(_folder);
			Directory.CreateDirectory(_folder);
			var mappings = new List<ColorConfig>
			{
				new ColorConfig("#FF00BBE4", "blue"),
				new ColorConfig("#FFFDB930", "orange"),
				new ColorConfig("#FF00BBE4", "cyan")
			};
			using (var file = new FileStream(Path.Combine(_folder, "ColorMapping.xml"), FileMode.Create))
			{
				new DataContractSerializer(mappings.GetType()).WriteObject(file, mappings);
			}
		}

		public void Dispose()
		{
			File.Delete(Path.Combine(_folder, "ColorMapping.xml"));
			if (!_folderExisted)
			{
				Directory.Delete(_folder);
			}
		}
	}

	public class PaperRulesTests : IClassFixture<ColorMappingFile>
	{
		[Fact]
		public void PenColourIsNamedFromTheMappingFile()
		{
			Assert.Equal("orange", ColorConverterHelper.Instance.GetColorName("#FFFDB930"));
		}

		[Fact]
		public void FirstExactMatchNamesTheColourAndOthersStayHex()
		{
			Assert.Equal("blue", ColorConverterHelper.Instance.GetColorName("#FF00BBE4"));
			Assert.Equal("#ff00bbe4", ColorConverterHelper.Instance.GetColorName("#ff00bbe4"));
		}
	}
}
