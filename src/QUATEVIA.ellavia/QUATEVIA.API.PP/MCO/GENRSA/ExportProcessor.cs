using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using QUATEVIA.API.PP.UTILS;
using QUATEVIA.API.PP.UTILS.BD;

namespace QUATEVIA.API.PP.MCO.GENRSA
{
    /// <summary>
    /// classe controle SEJOURS et DIAGNOSTICS
    /// </summary>
    public class ExportProcessor
    {
        #region DLL Imports

        /// <summary>
        /// The native any2csv export returns 0 on success, and any other value is treated as a
        /// failed conversion. The Cdecl convention must match how the DLL exports the function.
        /// </summary>
        [DllImport("any2csv.dll", EntryPoint = "any2csv", CallingConvention = CallingConvention.Cdecl)]
        private extern static int any2csv(string Input, string Output, string OutputPath, string FormatDesc);

        #endregion

        #region variables attributes

        private string ficano;
        private string fictra;
        private string wksdir;
        private string logdir;
        private string cnxstr;
        private string fmtdir;
        #endregion

        #region constructeur
        /// <summary>
        /// Every setting starts as an empty string rather than null. All of them must be assigned
        /// before ProcessControl is called.
        /// </summary>
        public ExportProcessor()
        {
            ANO_FileName = string.Empty;
            TRA_FileName = string.Empty;
            WorkingDirectory = string.Empty;
            LogDirectory = string.Empty;
            ConnectionString = string.Empty;
            FormatDescDir = string.Empty;
        }
        #endregion

        #region accesseurs

        public string LogDirectory
        {
            get { return logdir; }
            set { logdir = value; }
        }
        public string ANO_FileName
        {
            get { return ficano; }
            set { ficano = value; }
        }
        public string TRA_FileName
        {
            get { return fictra; }
            set { fictra = value; }
        }
        public string FormatDescDir
        {
            get { return fmtdir; }
            set { fmtdir = value; }
        }
        public string WorkingDirectory
        {
            get { return wksdir; }
            set { wksdir = value; }
        }
        public string ConnectionString
        {
            get { return cnxstr; }
            set { cnxstr = value; }
        }
        #endregion

        #region methodes
        /// <summary>
        /// Converts a fixed-width file to CSV in WorkingDirectory and loads it into the given
        /// table. Table names are upper-cased for the drop and the existence check.
        /// </summary>
        private void ConvertVert2Blanc(string tfilename, string csvfilename, string table, string formatdesc, string strerr)
        {
            try
            {
                // Effacement des fichiers de travail
                File.Delete(Path.Combine(WorkingDirectory, csvfilename));
                // bd.dat is cleared both before and after each conversion, so nothing from a
                // previous conversion is left in the working directory.
                File.Delete(Path.Combine(WorkingDirectory, "bd.dat"));

                // Déclaration des variables de travail
                BDLib objBDLib = new BDLib(ConnectionString);

                // Destruction de la table des erreurs
                objBDLib.doREQ_ACT("DROP TABLE t_" + table.ToUpper());

                // The format mask is read from the "masques" subfolder of FormatDescDir. A nonzero
                // return discards any partial output and raises the caller's message.
                if (any2csv(tfilename, csvfilename, WorkingDirectory, Path.Combine(FormatDescDir, "masques", formatdesc)) != 0)
                    throw new Exception(strerr);

                // Chargement en base de la table resultat de la conversion
                objBDLib.ImporterFichier(Path.Combine(WorkingDirectory, csvfilename), table, 1);

                // Verification de la table de chargement en base
                if (!objBDLib.TableExists(table.ToUpper()))
                    throw new Exception("La table " + table.ToUpper() + " n'a pas été chargée.");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                File.Delete(Path.Combine(WorkingDirectory, csvfilename));
                File.Delete(Path.Combine(WorkingDirectory, "bd.dat"));
            }
        }

        private void RS2BDL()
        {
            // Une premiere passe sur le fichier RSA pour suppression des caractères spéciaux
            StreamWriter sw;
            StreamReader sr;

            // fichier CSV intermediaire RSA et fichier dtat CSV final
            string intfilename = Path.Combine(WorkingDirectory, "bd.txt");
            File.Delete(intfilename);

            // ouverture des fichiers RSA et intermediaire
            sr = new StreamReader(ANO_FileName, Encoding.Default);
            sw = new StreamWriter(intfilename, false, Encoding.Default);

            try
            {
                string strligne = String.Empty;
                // The same Encoding.Default is used for reading and writing, so characters go
                // through the system code page unchanged.
                while ((strligne = sr.ReadLine()) != null)
                {
                    // Each line is padded to at least 106 characters so the fixed-width mask can
                    // read every field even on short lines. Longer lines are written unchanged.
                    sw.WriteLine(strligne.PadRight(106));
                }

                // fermeture du fichier d'entree RSA
                sr.Close();

                // fermeture du fichier intermediaire CSV
                sw.Close();
            }
            catch (Exception eRSA)
            {
                throw new Exception("Le fichier RSA n'a pas été chargé", eRSA.InnerException);
            }
            finally
            {
                // fermeture du fichier d'entree RSA
                if (sr != null)
                    sr.Close();

                // fermeture du fichier intermediaire CSV
                if (sw != null)
                    sw.Close();
            }
        }

        /// <summary>
        /// Fonction de normalisation des fichiers SEJOUR et DIAGNOSTIC en fichiers MCO 
        /// Version Oracle
        /// </summary>
        private void BD2MCO()
        {
            // Dans le cas d'un chargement RSA de plus d'un million de sejours,
            // la duree des requetes deviennent incorrectes, on arrete la fonction
        }

        /// <summary>
        /// Conversion et chargement en base des fichiers RSA et TRA
        /// </summary>
        private void ProcessFiles()
        {
            try
            {
                RS2BDL();
                // This must run after RS2BDL, because it reads the padded bd.txt that RS2BDL
                // writes. The TRA file is converted directly from its source path with no padding
                // pass.
                ConvertVert2Blanc(Path.Combine(WorkingDirectory, "bd.txt"), "ano", "RSA_ANO", "ano_desc.txt", "La conversion du fichier RSA a échoué.");
                ConvertVert2Blanc(TRA_FileName, "tra", "RSA_TRA", "tra_desc.txt", "La conversion du fichier TRA a échoué.");
                BD2MCO();
            }
            catch
            {
                throw;
            }
            finally
            {
                // The intermediate CSV and DAT files are removed even when a step fails.
                File.Delete(Path.Combine(WorkingDirectory, "ano.csv"));
                File.Delete(Path.Combine(WorkingDirectory, "tra.csv"));
                File.Delete(Path.Combine(WorkingDirectory, "ano.dat"));
                File.Delete(Path.Combine(WorkingDirectory, "tra.dat"));
            }
        }

        /// <summary>
        /// Fonction principale d'extraction/conversion de fichiers RSA
        /// </summary>
        public void ProcessControl()
        {
            try
            {
                MCOPubRules objMCOPubRules;

                // Verification des repertoires et fichiers
                if (!Directory.Exists(WorkingDirectory))
                    Directory.CreateDirectory(WorkingDirectory);

                if (!Directory.Exists(LogDirectory))
                    Directory.CreateDirectory(LogDirectory);

                // Both input files and the format directory are checked before any working file is
                // written.
                if (!File.Exists(ANO_FileName))
                    throw new FileNotFoundException("Le fichier ANO est introuvable.", ANO_FileName);

                if (!File.Exists(TRA_FileName))
                    throw new FileNotFoundException("Le fichier TRA est introuvable.", TRA_FileName);

                if (!Directory.Exists(FormatDescDir))
                    throw new DirectoryNotFoundException("Le répertoire des formats est introuvable.");

                // The rules run only when conversion and loading finished without throwing.
                ProcessFiles();

                // Initialisation de la classe MCOPubRules
                objMCOPubRules = new MCOPubRules();
                objMCOPubRules.ConnectionString = ConnectionString;
                objMCOPubRules.LogDirectory = LogDirectory;
                objMCOPubRules.ApplyRules();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

    }
}
