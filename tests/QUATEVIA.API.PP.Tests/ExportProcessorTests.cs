/*
 * xUnit tests that run ExportProcessor and BDLib against a PostgreSQL server on localhost. Each
 * test writes small fixed-width ANO and TRA files into its own temporary directory and points an
 * ExportProcessor at them. The tests then read back the loaded tables, the error tables and
 * MCOPubRules.log. All tests share the same database tables.
 */
using System;
using System.IO;
using Npgsql;
using Xunit;
using QUATEVIA.API.PP.MCO.GENRSA;
using QUATEVIA.API.PP.UTILS.BD;

namespace QUATEVIA.API.PP.Tests
{
    // une seule classe : les tests partagent les tables du PostgreSQL local
    public class ExportProcessorTests
    {
        /// <summary>
        /// A PostgreSQL server reachable with these settings must be running for the tests to pass.
        /// </summary>
        private const string cnxstr = "Host=localhost;Username=postgres;Password=postgres;Database=postgres";
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own GUID-named
        /// directory.
        /// </summary>
        private readonly string wksdir = Path.Combine(Path.GetTempPath(), "quatevia-" + Guid.NewGuid());

        private static string Ano(string cr, string cle)
        {
            // Only the CR codes and the key vary. The key is padded to ten characters so that
            // every line keeps the same width.
            return "750000001223117012026" + cr + "ANONYME000000000100001" + cle.PadRight(10) + "0101202605012026";
        }

        private static string Tra(string cle)
        {
            return cle.PadRight(10) + ("RSS" + cle).PadRight(20) + "1".PadRight(10) + "NAS".PadRight(20) + "0101202605C02105012026";
        }

        private static string Requete(string requete)
        {
            using (NpgsqlConnection objCnx = new NpgsqlConnection(cnxstr))
            {
                objCnx.Open();
                // Returns the first column of the first row as text. The queries below concatenate
                // several results so that one assertion can compare them.
                return new NpgsqlCommand(requete, objCnx).ExecuteScalar().ToString();
            }
        }

        private ExportProcessor Export(string formats)
        {
            Directory.CreateDirectory(wksdir);
            // ANO keys 1, 2 and 4 and TRA keys 1, 2 and 3: key 2 has a nonzero CR code, key 4 has
            // no TRA line and key 3 has no ANO line.
            File.WriteAllLines(Path.Combine(wksdir, "rsa.ano"), new string[] { Ano("0000000", "1"), Ano("0010000", "2"), Ano("0000000", "4") });
            File.WriteAllLines(Path.Combine(wksdir, "rsa.tra"), new string[] { Tra("1"), Tra("2"), Tra("3") });
            ExportProcessor objExport = new ExportProcessor();
            objExport.ANO_FileName = Path.Combine(wksdir, "rsa.ano");
            objExport.TRA_FileName = Path.Combine(wksdir, "rsa.tra");
            objExport.WorkingDirectory = Path.Combine(wksdir, "travail");
            objExport.LogDirectory = Path.Combine(wksdir, "log");
            objExport.FormatDescDir = formats;
            objExport.ConnectionString = cnxstr;
            return objExport;
        }

        [Fact]
        public void ProcessControl_ChargeLesTablesEtLesErreurs()
        {
            ExportProcessor objExport = Export(Path.Combine(AppContext.BaseDirectory, "formats"));
            objExport.ProcessControl();
            // A second run must rebuild the tables rather than append to them, so the counts below
            // stay at 3.
            objExport.ProcessControl();

            // Expected: 3 ANO rows, 3 TRA rows, error keys 2 and 4 in t_RSA_ANO, and key 3 in
            // t_RSA_TRA.
            Assert.Equal("3 3 2,4 3", Requete("SELECT (SELECT count(*) FROM RSA_ANO) || ' ' || (SELECT count(*) FROM RSA_TRA) || ' ' || (SELECT string_agg(CLE_RSA, ',' ORDER BY CLE_RSA) FROM t_RSA_ANO) || ' ' || (SELECT string_agg(CLE_RSA, ',') FROM t_RSA_TRA)"));
            // Shows how the fixed-width ANO line for key 2 is split into columns, including its CR
            // codes 0,0,1,0,0,0,0.
            Assert.Equal("(750000001,223,117,01,2026,0,0,1,0,0,0,0,ANONYME0000000001,00001,2,01012026,05012026)", Requete("SELECT r::text FROM RSA_ANO r WHERE CLE_RSA = '2'"));
            Assert.Equal("(3,RSS3,1,NAS,01012026,05C021,05012026)", Requete("SELECT r::text FROM RSA_TRA r WHERE CLE_RSA = '3'"));
            // Counts match the error tables above, with one line per rule.
            Assert.Equal("t_RSA_ANO : 2 ligne(s) en erreur\nt_RSA_TRA : 1 ligne(s) en erreur\n", File.ReadAllText(Path.Combine(wksdir, "log", "MCOPubRules.log")));
        }

        [Fact]
        public void ProcessControl_Erreurs()
        {
            ExportProcessor objExport = Export(Path.Combine(wksdir, "formats"));
            // The formats directory does not exist yet.
            Assert.Throws<DirectoryNotFoundException>(() => objExport.ProcessControl());
            // Once the formats directory holds only an empty masques folder, the conversion fails
            // with this message.
            Directory.CreateDirectory(Path.Combine(wksdir, "formats", "masques"));
            Assert.Equal("La conversion du fichier RSA a échoué.", Assert.Throws<Exception>(() => objExport.ProcessControl()).Message);
            // Checked last, once the formats directory exists: a missing ANO file raises
            // FileNotFoundException.
            objExport.ANO_FileName = Path.Combine(wksdir, "absent.ano");
            Assert.Throws<FileNotFoundException>(() => objExport.ProcessControl());
        }

        [Fact]
        public void BDLib_TableAbsente()
        {
            BDLib objBDLib = new BDLib(cnxstr);
            // A failed statement returns -1 instead of throwing.
            Assert.Equal(-1, objBDLib.doREQ_ACT("DROP TABLE t_absente"));
            // to_regclass folds the unquoted upper-case name to lower case, so this looks up
            // t_absente.
            Assert.False(objBDLib.TableExists("T_ABSENTE"));
        }
    }
}
