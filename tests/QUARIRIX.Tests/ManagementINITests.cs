/*
 * Checks ManagementINI on a temp file. Section and key names match whatever their case, and spaces
 * around "=" are allowed. A missing key or a missing section both read as "-Errore". Writes
 * replace existing keys and add new keys and sections while untouched values such as FRENO 0, W0
 * survive, all seen through a fresh instance.
 */
using System.IO;
using Xunit;

namespace QUARIRIX.Tests
{
    public class ManagementINITests
    {
        [Fact]
        public void ReadsAndWritesGdataStyleFile()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "[TABELLA]\nN=31\n[velocita]\nS0 = 100\nS1=200\n[FRENO 0]\nW0=30\n");
            var ini = new ManagementINI(path);
            Assert.Equal("31", ini.ReadKey("TABELLA", "N"));
            Assert.Equal("100", ini.ReadKey("VELOCITA", "s0"));
            Assert.Equal("-Errore", ini.ReadKey("FRENO 0", "W1"));
            // A section that does not exist reads the same as a missing key in an existing one.
            Assert.Equal("-Errore", ini.ReadKey("FRENO 9", "W0"));

            ini.WriteFile("VELOCITA", "S1", "250");
            ini.WriteFile("VELOCITA", "S2", "300");
            ini.WriteFile("SVILUPPO", "Ruota", "2100");
            var again = new ManagementINI(path);
            Assert.Equal("250", again.ReadKey("VELOCITA", "S1"));
            Assert.Equal("300", again.ReadKey("VELOCITA", "S2"));
            Assert.Equal("2100", again.ReadKey("SVILUPPO", "Ruota"));
            Assert.Equal("30", again.ReadKey("FRENO 0", "W0"));
            File.Delete(path);
        }
    }
}
