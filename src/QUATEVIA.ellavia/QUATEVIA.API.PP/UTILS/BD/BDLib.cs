using System.IO;
using Npgsql;

namespace QUATEVIA.API.PP.UTILS.BD
{
    /// <summary>
    /// classe d'accès à la base de données (PostgreSQL par Npgsql)
    /// </summary>
    public class BDLib
    {
        #region variables attributes
        private string cnxstr;
        #endregion

        #region constructeur
        public BDLib(string connectionString)
        {
            cnxstr = connectionString;
        }
        #endregion

        #region methodes
        /// <summary>
        /// Exécution d'une requête action : nombre de lignes traitées, -1 si la requête échoue
        /// </summary>
        public int doREQ_ACT(string requete)
        {
            // Each call opens its own connection with no transaction, so every statement commits
            // on its own.
            using (NpgsqlConnection objCnx = new NpgsqlConnection(cnxstr))
            {
                objCnx.Open();
                try
                {
                    return new NpgsqlCommand(requete, objCnx).ExecuteNonQuery();
                }
                catch (PostgresException)
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Chargement d'un fichier séparé par ';' dans une table recréée, colonnes nommées par la première ligne
        /// </summary>
        public void ImporterFichier(string fichier, string table, int entete)
        {
            // The whole file is held in memory; an empty file fails on lignes[0].
            string[] lignes = File.ReadAllLines(fichier);

            doREQ_ACT("DROP TABLE " + table);
            // The first line always names the columns, whatever entete is, and every column is
            // text. For example, a header "A;B" gives "CREATE TABLE t (A text, B text)". The names
            // go in unquoted, so PostgreSQL folds them to lower case.
            doREQ_ACT("CREATE TABLE " + table + " (" + string.Join(" text, ", lignes[0].Split(';')) + " text)");

            using (NpgsqlConnection objCnx = new NpgsqlConnection(cnxstr))
            {
                objCnx.Open();
                // COPY text format: each data line needs as many fields as the header, and
                // backslash escapes apply. Disposing the writer ends the COPY, so load errors
                // surface there.
                using (TextWriter objCopie = objCnx.BeginTextImport("COPY " + table + " FROM STDIN (DELIMITER ';')"))
                {
                    for (int i = entete; i < lignes.Length; i++)
                        objCopie.WriteLine(lignes[i]);
                }
            }
        }

        /// <summary>
        /// Existence d'une table, quelle que soit la casse de son nom
        /// </summary>
        public bool TableExists(string table)
        {
            using (NpgsqlConnection objCnx = new NpgsqlConnection(cnxstr))
            {
                objCnx.Open();
                // to_regclass gives NULL for a missing table instead of an error; an unquoted name
                // is folded, so "T_ABSENTE" finds t_absente.
                NpgsqlCommand objCmd = new NpgsqlCommand("SELECT to_regclass(@table) IS NOT NULL", objCnx);
                objCmd.Parameters.AddWithValue("table", table);
                return (bool)objCmd.ExecuteScalar();
            }
        }
        #endregion
    }
}
