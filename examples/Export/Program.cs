using System;
using System.IO;
using QUATEVIA.API.PP.MCO.GENRSA;

// Exemple : Export <fichier ANO> <fichier TRA> <travail> <log> <formats> <connexion>
ExportProcessor objExport = new ExportProcessor();
// Six positional arguments are required; a shorter command line throws before any processing
// starts.
objExport.ANO_FileName = args[0];
objExport.TRA_FileName = args[1];
objExport.WorkingDirectory = args[2];
objExport.LogDirectory = args[3];
objExport.FormatDescDir = args[4];
objExport.ConnectionString = args[5];
objExport.ProcessControl();
Console.Write(File.ReadAllText(Path.Combine(args[3], "MCOPubRules.log")));
