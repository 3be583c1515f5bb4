/*
 * Merges a device catalogue into the folder of catalogues at addressOfBases, matching it by file
 * name without extension. If the folder has no catalogue of that name, the whole source file is
 * copied in. Otherwise each model in the source Full_Table that the target lacks is read from its
 * source type table and inserted into the target table of the same name, which is first created
 * with its triggers if it is missing. The four-argument constructor also copies soft and hard
 * options the target lacks, records each copied option and device in copied for ReturnList, and
 * then resets the Options and Options_Hard flags of the target's user rows. All work runs inside
 * the constructors, which report through message boxes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using ElmeDor;
using ElmeDor.Additional;
using ElmeDor.Classes;
using ElmeDor.SQLite;
using Avalonia.Controls;

namespace ElmeDor.Merging;

/// <summary>
/// Creating an instance performs the merge; ReturnList has a list to return only after the
/// four-argument constructor.
/// </summary>
public class MergeDatabases
{
    /// <summary>
    /// Filled only by the four-argument constructor; the three-argument one leaves it null, so
    /// ReturnList then returns null.
    /// </summary>
    public List<CopiedDevice> copied;
    /// <summary>
    /// Merges devices without option handling or record keeping; fileName is both the catalogue
    /// name and the default manufacturer of any table created here. When fullPath already is the
    /// target file, neither branch runs and no message is shown.
    /// </summary>
    public MergeDatabases(string fullPath, string fileName, string addressOfBases)
    {
        // Names are compared without extension, so a file of that name with any extension counts
        // as present, while the copy and every read below use fileName.xml.
        var databaseFiles = Directory.GetFiles(addressOfBases).ToList();
        var databaseNames = databaseFiles.Select(x => Path.GetFileNameWithoutExtension(x)).ToList();

        if (!databaseNames.Contains(fileName)) //Если такого файла на стороне нет - копируем весь
        {
            // Copies the source file unchanged, including its tables, triggers and options.
            File.Copy(fullPath, Path.Combine(addressOfBases, $"{fileName}.xml"));
            MessageBox.Show($"There was not a database {fileName}, so the file was just imported",
                "Information");
        }
        else if (fullPath != Path.Combine(addressOfBases, $"{fileName}.xml")) // Если файл существует, копируем отдельные устройства
        {
            // The two Full_Table lists are compared by model name only, so a model already in the
            // target is never copied or overwritten, even if its data differs.
            var query = "SELECT Model from Full_Table";
            var listMain = SQLiteMethods.ReturnList(fullPath, query, "Model", true);
            var listAdd = SQLiteMethods.ReturnList(Path.Combine(addressOfBases, $"{fileName}.xml"), query, "Model", true);

            // Every user table left after excluding system, summary, parameter and option tables
            // by name is treated as a per-type device table.
            var typeTablesQuery = "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' AND name NOT LIKE 'Full_Table' and name NOT LIKE 'Parameters' and name NOT LIKE 'Options' and name NOT LIKE 'Options_Hard';";
            var listMainTypes = SQLiteMethods.ReturnList(fullPath, typeTablesQuery, "name", true);
            var listAddTypes = SQLiteMethods.ReturnList(Path.Combine(addressOfBases, $"{fileName}.xml"), typeTablesQuery, "name", true);
            
            foreach (var db in listMain)
            {
                // Example: source models A, B and C against target models A and C; only B goes
                // through the steps below.
                if (!listAdd.Contains(db)) //Если добавлено новое устройство, то в принципе его можно просто добавить
                {
                    var sType = "";
                    // The first source type table that holds the model wins; if none holds it,
                    // sType stays empty.
                    foreach (var t in listMainTypes)
                    {
                        // Receives the source folder and fileName rather than fullPath itself.
                        var det = SQLiteMethods.CheckIfDeviceExistsInTable(Path.GetDirectoryName(fullPath), fileName,
                            t, db);
                        if (det)
                        {
                            sType = t;
                            break;
                        }
                    }
                    // listAddTypes is extended below, so a type table is created only once, even
                    // when several new models share it.
                    if (!listAddTypes.Contains(sType))
                    {
                        // The table name is quoted as an identifier, while the manufacturer is
                        // escaped for use inside single-quoted literals.
                        var typeName = QuoteIdentifier(sType);
                        var manufacturer = Escape(fileName);
                        // The new table has the Full_Table columns plus an ID key; Manufacturer
                        // and Manuf default to the catalogue name, and User defaults to Yes.
                        var createTable = $@"CREATE TABLE IF NOT EXISTS {typeName} (
                            ID           INTEGER PRIMARY KEY,
                            Manufacturer STRING  CONSTRAINT '{manufacturer}' DEFAULT '{manufacturer}',
                            Model        STRING,
                            Comment      STRING,
                            Manuf        STRING  CONSTRAINT '{manufacturer}' DEFAULT '{manufacturer}',
                            Mod          STRING,
                            Sysname      STRING,
                            INs          STRING,
                            OUTs         STRING,
                            Width        DOUBLE,
                            Height       DOUBLE,
                            Depth        DOUBLE,
                            Power        DOUBLE,
                            Options      STRING  CONSTRAINT [No] DEFAULT [No],
                            Options_Hard STRING  CONSTRAINT [No] DEFAULT [No],
                            Type         STRING  CONSTRAINT Square DEFAULT Square,
                            User         STRING  CONSTRAINT Yes DEFAULT Yes
                            );";
                        SoftDatabase.RunQuery(@$"Data Source={Path.Combine(addressOfBases, $"{fileName}.xml")}", createTable);
                        // Deleting a row from the type table removes rows with the same model from
                        // Full_Table, but only those marked User = 'Yes'. For example, sType
                        // Mixers gives the trigger Delete_From_Full_Because_Mixers.
                        var trigger = $"CREATE TRIGGER {QuoteIdentifier("Delete_From_Full_Because_" + sType)} AFTER DELETE ON {typeName} BEGIN DELETE FROM Full_Table WHERE OLD.Model = Model AND User = 'Yes';END;";
                        SoftDatabase.RunQuery(@$"Data Source={Path.Combine(addressOfBases, $"{fileName}.xml")}", trigger);
                        // This trigger puts a copied device into Full_Table: InsertDeviceToTable
                        // writes only the type table, and the trigger copies every column of the
                        // new row across.
                        var insertTrigger = $@"CREATE TRIGGER {QuoteIdentifier("Insert_to_Full_from_" + sType)}
        AFTER INSERT
        ON {typeName}
        BEGIN
                        INSERT INTO Full_Table (
                            Manufacturer,
                            Model,
                            Comment,
                            Manuf,
                            Mod,
                            Sysname,
                            INs,
                            OUTs,
                            Width,
                            Height,
                            Depth,
                            Power,
                            Options,
                            Options_Hard,
                            Type,
                            User
                        )
                        VALUES (
                            NEW.Manufacturer,
                            NEW.Model,
                            NEW.Comment,
                            NEW.Manuf,
                            NEW.Mod,
                            NEW.Sysname,
                            NEW.INs,
                            NEW.OUTs,
                            NEW.Width,
                            NEW.Height,
                            NEW.Depth,
                            NEW.Power,
                            NEW.Options,
                            NEW.Options_Hard,
                            NEW.Type,
                            NEW.User
                        );
        END;";
                        SoftDatabase.RunQuery(@$"Data Source={Path.Combine(addressOfBases, $"{fileName}.xml")}", insertTrigger);
                        // Edits in the type table are copied onto every Full_Table row that
                        // carries the old model name, whatever its User value.
                        var updateTrigger = $@"CREATE TRIGGER {QuoteIdentifier("Update_Full_Because_" + sType)}
        AFTER UPDATE
        ON {typeName}
    BEGIN
        UPDATE Full_Table
        SET Manufacturer = NEW.Manufacturer,
        Model = NEW.Model,
        Comment = NEW.Comment,
        Manuf = NEW.Manuf,
        Mod = NEW.Mod,
        Sysname = NEW.Sysname,
        INs = NEW.INs,
        OUTs = NEW.OUTs,
        Width = NEW.Width,
        Height = NEW.Height,
        Depth = NEW.Depth,
        Power = NEW.Power,
        Options = NEW.Options,
        Options_Hard = NEW.Options_Hard,
        Type = NEW.Type,
        User = NEW.User
            WHERE OLD.Model = Model;
    END;";
                        SoftDatabase.RunQuery(@$"Data Source={Path.Combine(addressOfBases, $"{fileName}.xml")}", updateTrigger);
                        // Without this entry, the next model of the same type would run the CREATE
                        // TRIGGER statements again, and they have no IF NOT EXISTS.
                        listAddTypes.Add(sType);
                    }
                    // Built from the source folder and fileName.xml, which equals fullPath only
                    // when the source file itself has that name and extension.
                    var mainConStr = $@"Data Source={Path.Combine(Path.GetDirectoryName(fullPath), $"{fileName}.xml")};";
                    var device = SQLiteMethods.GetDeviceInfo(fileName, sType, fileName, db, mainConStr);
                    // Writes into the target table of the same type; the insert trigger then adds
                    // the row to Full_Table.
                    SQLiteMethods.InsertDeviceToTable(addressOfBases, fileName, sType, device);
                }
            }
            // Shown after the loop even when no model was new.
            MessageBox.Show($"Merging was done",
                "Information");
        }
    }
    /// <summary>
    /// Does the same merge, and adds option copying, a record of what was copied, and a final pass
    /// that resets option flags; check is not read. Unlike the other constructor, the flag pass
    /// also runs when fullPath already is the target file.
    /// </summary>
    public MergeDatabases(string fullPath, string fileName, string addressOfBases, bool check)
    {
        // A fresh list for each instance; ReturnList hands out this same list.
        copied = new List<CopiedDevice>();
        var databaseFiles = Directory.GetFiles(addressOfBases).ToList();
        var databaseNames = databaseFiles.Select(x => Path.GetFileNameWithoutExtension(x)).ToList();

        
        // The host lists stay empty when the folder has no catalogue of that name yet, so that no
        // empty file is opened in its place; they are used again in the flag pass below.
        var mainConStr = $@"Data Source={Path.Combine(Path.GetDirectoryName(fullPath), $"{fileName}.xml")};";
        var hostConStr = $@"Data Source={Path.Combine(addressOfBases, $"{fileName}.xml")};";
        
        // Source options are read before the branches, so the flag pass can combine them with the
        // host's.
        var sHardMain = $@"select * from Options_Hard";
        var mainListHard = SQLiteMethods.GetHardOptions(mainConStr, sHardMain);
        var sSoftMain = $@"select * from Options";
        var mainListSoft = SQLiteMethods.GetSoftOptions(mainConStr, sSoftMain);
        
        var sHardHost = $@"select * from Options_Hard";
        var hostListHard = databaseNames.Contains(fileName) ? SQLiteMethods.GetHardOptions(hostConStr, sHardHost) : new List<HardOption>();
        var sSoftHost = $@"select * from Options";
        var hostListSoft = databaseNames.Contains(fileName) ? SQLiteMethods.GetSoftOptions(hostConStr, sSoftHost) : new List<SoftOption>();
        
        if (!databaseNames.Contains(fileName)) //Если такого файла на стороне нет - копируем весь
        {
            // Nothing is recorded in copied for a whole-file import.
            File.Copy(fullPath, Path.Combine(addressOfBases, $"{fileName}.xml"));
            MessageBox.Show($"There was not a database {fileName}, so the file was just imported",
                "Information");
        }
        else
        {
            if (fullPath != Path.Combine(addressOfBases,
                    $"{fileName}.xml")) // Если файл существует, копируем отдельные устройства
            {
                var query = "SELECT Model from Full_Table";
                var listMain = SQLiteMethods.ReturnList(fullPath, query, "Model", true);
                var listAdd = SQLiteMethods.ReturnList(Path.Combine(addressOfBases, $"{fileName}.xml"), query, "Model", true);

                var typeTablesQuery =
                    "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' AND name NOT LIKE 'Full_Table' and name NOT LIKE 'Parameters' and name NOT LIKE 'Options' and name NOT LIKE 'Options_Hard';";
                var listMainTypes = SQLiteMethods.ReturnList(fullPath, typeTablesQuery, "name", true);
                var listAddTypes =
                    SQLiteMethods.ReturnList(Path.Combine(addressOfBases, $"{fileName}.xml"), typeTablesQuery, "name", true);

                // Creates each source hard option whose Model and OptName pair is missing from the
                // host list read before the merge. Example: host has (M1, Rack) and source has
                // (M1, Rack) and (M1, Fan); only Fan is created and recorded.
                foreach (var hos in mainListHard)
                {
                    List<HardOption> hh = hostListHard.Where(x => x.Model == hos.Model && x.OptName == hos.OptName)
                        .ToList();
                    if (hh.Count == 0)
                    {
                        SQLiteMethods.CreateHardOption(hostConStr, hos);
                        // Recorded by option name, in the same list as copied devices.
                        copied.Add(new CopiedDevice(fileName, hos.OptName));
                    }
                }
                // Soft options follow the same pair rule against the host soft list.
                foreach (var sos in mainListSoft)
                {
                    
                    List<SoftOption> hss = hostListSoft.Where(x => x.Model == sos.Model && x.OptName == sos.OptName)
                        .ToList();
                    if (hss.Count == 0)
                    {
                        SQLiteMethods.CreateSoftOption(hostConStr, sos);
                        copied.Add(new CopiedDevice(fileName, sos.OptName));
                    }
                }

                // Same device copy as the three-argument constructor, except that each copied
                // model is also recorded.
                foreach (var db in listMain)
                {
                    var sType = "";
                    if (!listAdd.Contains(db)) //Если добавлено новое устройство, то в принципе его можно просто добавить
                    {
                        
                        foreach (var t in listMainTypes)
                        {
                            var det = SQLiteMethods.CheckIfDeviceExistsInTable(Path.GetDirectoryName(fullPath), fileName,
                                t, db);
                            if (det)
                            {
                                sType = t;
                                break;
                            }
                        }

                        if (!listAddTypes.Contains(sType))
                        {
                            var typeName = QuoteIdentifier(sType);
                            var manufacturer = Escape(fileName);
                            var createTable = $@"CREATE TABLE IF NOT EXISTS {typeName} (
                            ID           INTEGER PRIMARY KEY,
                            Manufacturer STRING  CONSTRAINT '{manufacturer}' DEFAULT '{manufacturer}',
                            Model        STRING,
                            Comment      STRING,
                            Manuf        STRING  CONSTRAINT '{manufacturer}' DEFAULT '{manufacturer}',
                            Mod          STRING,
                            Sysname      STRING,
                            INs          STRING,
                            OUTs         STRING,
                            Width        DOUBLE,
                            Height       DOUBLE,
                            Depth        DOUBLE,
                            Power        DOUBLE,
                            Options      STRING  CONSTRAINT [No] DEFAULT [No],
                            Options_Hard STRING  CONSTRAINT [No] DEFAULT [No],
                            Type         STRING  CONSTRAINT Square DEFAULT Square,
                            User         STRING  CONSTRAINT Yes DEFAULT Yes
                            );";
                            
                            SoftDatabase.RunQuery(@$"Data Source={Path.Combine(addressOfBases, $"{fileName}.xml")}",
                                createTable);
                            var trigger = $"CREATE TRIGGER {QuoteIdentifier("Delete_From_Full_Because_" + sType)} AFTER DELETE ON {typeName} BEGIN DELETE FROM Full_Table WHERE OLD.Model = Model AND User = 'Yes';END;";
                            SoftDatabase.RunQuery(@$"Data Source={Path.Combine(addressOfBases, $"{fileName}.xml")}",
                                trigger);
                            var insertTrigger = $@"CREATE TRIGGER {QuoteIdentifier("Insert_to_Full_from_" + sType)}
        AFTER INSERT
        ON {typeName}
        BEGIN
                        INSERT INTO Full_Table (
                            Manufacturer,
                            Model,
                            Comment,
                            Manuf,
                            Mod,
                            Sysname,
                            INs,
                            OUTs,
                            Width,
                            Height,
                            Depth,
                            Power,
                            Options,
                            Options_Hard,
                            Type,
                            User
                        )
                        VALUES (
                            NEW.Manufacturer,
                            NEW.Model,
                            NEW.Comment,
                            NEW.Manuf,
                            NEW.Mod,
                            NEW.Sysname,
                            NEW.INs,
                            NEW.OUTs,
                            NEW.Width,
                            NEW.Height,
                            NEW.Depth,
                            NEW.Power,
                            NEW.Options,
                            NEW.Options_Hard,
                            NEW.Type,
                            NEW.User
                        );
        END;";
                            SoftDatabase.RunQuery(@$"Data Source={Path.Combine(addressOfBases, $"{fileName}.xml")}",
                                insertTrigger);
                            var updateTrigger = $@"CREATE TRIGGER {QuoteIdentifier("Update_Full_Because_" + sType)}
        AFTER UPDATE
        ON {typeName}
    BEGIN
        UPDATE Full_Table
        SET Manufacturer = NEW.Manufacturer,
        Model = NEW.Model,
        Comment = NEW.Comment,
        Manuf = NEW.Manuf,
        Mod = NEW.Mod,
        Sysname = NEW.Sysname,
        INs = NEW.INs,
        OUTs = NEW.OUTs,
        Width = NEW.Width,
        Height = NEW.Height,
        Depth = NEW.Depth,
        Power = NEW.Power,
        Options = NEW.Options,
        Options_Hard = NEW.Options_Hard,
        Type = NEW.Type,
        User = NEW.User
            WHERE OLD.Model = Model;
    END;";
                            SoftDatabase.RunQuery(@$"Data Source={Path.Combine(addressOfBases, $"{fileName}.xml")}",
                                updateTrigger);
                            listAddTypes.Add(sType);
                        }
                        // mainConStr is the source connection string built at the top.
                        var device = SQLiteMethods.GetDeviceInfo(fileName, sType, fileName, db, mainConStr);
                        SQLiteMethods.InsertDeviceToTable(addressOfBases, fileName, sType, device);
                        // Records the model name that GetDeviceInfo returns.
                        copied.Add(new CopiedDevice(fileName, device.Model));
                    }
                }

            }
            // The flag pass reads every model now in the host Full_Table, after any merge above.
            var listDev = SQLiteMethods.ReturnList(Path.Combine(addressOfBases, $"{fileName}.xml"), $"SELECT Model from Full_Table", "Model", true);
            var typeTables = SQLiteMethods.ReturnList(Path.Combine(addressOfBases, $"{fileName}.xml"), $"SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' AND name NOT LIKE 'Full_Table' and name NOT LIKE 'Parameters' and name NOT LIKE 'Options' and name NOT LIKE 'Options_Hard';", "name", true);
            // Maps each type table to the models it holds; table names from sqlite_master are
            // unique, so Add meets no duplicate key.
            Dictionary<string, List<string>> dicModel = new Dictionary<string, List<string>>();
            foreach (var ty in typeTables)
            {
                string sQu = $@"SELECT Model from {QuoteIdentifier(ty)}";
                dicModel.Add(ty, SQLiteMethods.ReturnList(Path.Combine(addressOfBases, $"{fileName}.xml"), sQu, "Model", true));
            }
            
            foreach (var sDev in listDev)
            {
                string sType = "";
                // There is no break, so a model found in several type tables takes the last one
                // enumerated; a model in none leaves sType empty.
                foreach (KeyValuePair<string, List<string>> dicM in dicModel)
                {
                    if (dicM.Value.Contains(sDev))
                    {
                        sType = dicM.Key;
                    }
                }
                
                
                // A model gets Options = 'Yes' when any soft option for it is in the host list
                // read before the merge or in the source list. Checking the source too covers
                // options copied above, which the older host list lacks. Example: model M2 with
                // one source soft option and none in the host becomes Yes.
                if (hostListSoft.Where(x => x.Model == sDev).ToList().Count > 0 || mainListSoft.Where(x => x.Model == sDev).ToList().Count > 0)
                {
                    // Only user rows of this manufacturer change. The UPDATE fires the type
                    // table's update trigger where one exists, carrying the flag into Full_Table.
                    SoftDatabase.RunQuery(hostConStr, $"UPDATE '{Escape(sType)}' SET Options = '{"Yes"}' WHERE Manufacturer = '{Escape(fileName)}' AND Model = '{Escape(sDev)}' AND User = 'Yes'");
                }
                else
                {
                    SoftDatabase.RunQuery(hostConStr, $"UPDATE '{Escape(sType)}' SET Options = '{"No"}' WHERE Manufacturer = '{Escape(fileName)}' AND Model = '{Escape(sDev)}' AND User = 'Yes'");
                }

                // Options_Hard follows the same rule, using the hard option lists.
                if (hostListHard.Where(x => x.Model == sDev).ToList().Count > 0 || mainListHard.Where(x => x.Model == sDev).ToList().Count > 0)
                {
                    SoftDatabase.RunQuery(hostConStr, $"UPDATE '{Escape(sType)}' SET Options_Hard = '{"Yes"}' WHERE Manufacturer = '{Escape(fileName)}' AND Model = '{Escape(sDev)}' AND User = 'Yes'");
                }
                else
                {
                    SoftDatabase.RunQuery(hostConStr, $"UPDATE '{Escape(sType)}' SET Options_Hard = '{"No"}' WHERE Manufacturer = '{Escape(fileName)}' AND Model = '{Escape(sDev)}' AND User = 'Yes'");
                }
            }
        }
    }

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public List<CopiedDevice> ReturnList()
    {
        return copied;
    }

    /// <summary>
    /// Doubles single quotes so the value can sit inside a single-quoted SQL literal; for example,
    /// O'Neil becomes O''Neil. A null value stays null.
    /// </summary>
    private static string Escape(string value)
    {
        return value?.Replace("'", "''");
    }

    /// <summary>
    /// Wraps the value in double quotes and doubles any inner ones, so names with spaces or quotes
    /// stay one identifier; for example, Big "A" becomes "Big ""A""". A null value gives an empty
    /// quoted name.
    /// </summary>
    private static string QuoteIdentifier(string value)
    {
        return "\"" + (value ?? "").Replace("\"", "\"\"") + "\"";
    }
}
