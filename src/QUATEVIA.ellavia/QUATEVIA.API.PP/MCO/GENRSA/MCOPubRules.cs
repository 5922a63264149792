/*
 * Builds the two error tables t_RSA_ANO and t_RSA_TRA from RSA_ANO and RSA_TRA, and writes one row
 * count per table to MCOPubRules.log. Set ConnectionString and LogDirectory before calling
 * ApplyRules. Each rule is one row of the static regles array, pairing an error table name with
 * the SELECT that picks its rows, and each call rebuilds both tables from scratch.
 */
using System;
using System.IO;
using System.Text;
using QUATEVIA.API.PP.UTILS.BD;

namespace QUATEVIA.API.PP.MCO.GENRSA
{
    /// <summary>
    /// classe des règles MCO du secteur public appliquées aux tables RSA_ANO et RSA_TRA
    /// </summary>
    public class MCOPubRules
    {
        #region variables attributes
        private string cnxstr;
        private string logdir;

        // table des erreurs et requête de sélection des lignes en erreur
        private static readonly string[,] regles =
        {
            { "t_RSA_ANO", "SELECT * FROM RSA_ANO WHERE CRSECU || CRDNAI || CRSEXE || CRNODA || CRFUSHOSP || CRFUSPMSI || CRDTENT <> '0000000' OR CLE_RSA NOT IN (SELECT CLE_RSA FROM RSA_TRA)" },
            { "t_RSA_TRA", "SELECT * FROM RSA_TRA WHERE CLE_RSA NOT IN (SELECT CLE_RSA FROM RSA_ANO)" }
        };
        #endregion

        #region constructeur
        public MCOPubRules()
        {
            ConnectionString = string.Empty;
            LogDirectory = string.Empty;
        }
        #endregion

        #region accesseurs
        public string ConnectionString
        {
            get { return cnxstr; }
            set { cnxstr = value; }
        }
        public string LogDirectory
        {
            get { return logdir; }
            set { logdir = value; }
        }
        #endregion

        #region methodes
        /// <summary>
        /// Remplissage des tables des erreurs et écriture du journal MCOPubRules.log
        /// </summary>
        public void ApplyRules()
        {
            BDLib objBDLib = new BDLib(ConnectionString);
            StringBuilder strLog = new StringBuilder();

            // An RSA_ANO row is in error when its seven CR codes, joined, differ from '0000000',
            // or when its CLE_RSA has no RSA_TRA row. With the test data, key 2 (codes 0010000)
            // and key 4 (no TRA row) qualify, and TRA key 3 has no ANO row.
            for (int i = 0; i < regles.GetLength(0); i++)
            {
                // doREQ_ACT turns a PostgreSQL error into -1, so dropping a table that does not
                // exist yet on a first run is not fatal.
                objBDLib.doREQ_ACT("DROP TABLE " + regles[i, 0]);
                // WITH NO DATA copies only the columns of the rule's SELECT; the INSERT below
                // fills the table.
                objBDLib.doREQ_ACT("CREATE TABLE " + regles[i, 0] + " AS " + regles[i, 1] + " WITH NO DATA");
                // The INSERT's affected-row count is the number of error rows, and 0 is valid.
                // Only -1 from a failed statement aborts, before the log is written and after
                // earlier rules have already been rebuilt.
                int nblignes = objBDLib.doREQ_ACT("INSERT INTO " + regles[i, 0] + " " + regles[i, 1]);
                if (nblignes < 0)
                    throw new Exception("La règle " + regles[i, 0] + " n'a pas pu être appliquée.");
                strLog.AppendLine(regles[i, 0] + " : " + nblignes + " ligne(s) en erreur");
            }

            // Overwritten on each call, with one line per rule in array order.
            File.WriteAllText(Path.Combine(LogDirectory, "MCOPubRules.log"), strLog.ToString());
        }
        #endregion
    }
}
