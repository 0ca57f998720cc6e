/*
 * StringLoader reads a module file of lines, each an id, a tab and its text. This checks lookups
 * with non-ASCII text, null for an absent id, and Win32Exception when the file cannot be loaded.
 */
using System.ComponentModel;
using System.IO;
using Xunit;

namespace InstallCheck.Tests {
	public class StringLoaderTests {
		[Fact]
		public void LoadsStringsByIdAndThrowsForAModuleThatCannotBeLoaded() {
			string module = Path.Combine(Installation.NewFolder(), "strings.dll");
			File.WriteAllText(module, "100\tDatabase\n101\tGrüße aus dem Modul\n");

			using (StringLoader loader = new StringLoader(module)) {
				Assert.Equal("Database", loader.Load(100));
				Assert.Equal("Grüße aus dem Modul", loader.Load(101));
				Assert.Null(loader.Load(102));
			}
			Assert.Throws<Win32Exception>(() => new StringLoader(module + ".missing"));
		}
	}
}
