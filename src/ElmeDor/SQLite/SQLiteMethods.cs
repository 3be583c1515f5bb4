/*
 * Wraps Microsoft.Data.Sqlite calls that read and write device rows and hardware and software
 * option rows. Each database method opens its own connection, runs its statement, copies the
 * result into a Device, HardOption, SoftOption or string list, and closes again, so the class
 * holds no state and the methods can be called in any order. Some methods take a full connection
 * string; others build one from a folder and a base name by appending ".xml" to it. Table names
 * are pasted into the SQL text, while looked-up and written values travel as bound parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Data;
using System.Security;
using Microsoft.Data.Sqlite;
using ElmeDor.Additional;
using ElmeDor.Classes;



namespace ElmeDor.SQLite
{
	/// <summary>
	/// Static helpers only; there are no fields, so nothing carries over from one call to the next.
	/// </summary>
	public static class SQLiteMethods
	{
        /// <summary>
        /// Runs caller-supplied SQL text as is, with no parameters, and discards any rows or row
        /// count it produces.
        /// </summary>
        public static void RunQuery(string connection, string command)
        {
                using (SqliteConnection conn = new SqliteConnection(connection))
                {
                    conn.Open();
                    using (SqliteCommand cmd = conn.CreateCommand())
                    {
                    cmd.CommandText = command;
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
        }
        /// <summary>
        /// Looks up one device by model in the given table and maps the fixed column list into a
        /// Device; the database argument plays no part because the connection string is used
        /// directly.
        /// </summary>
        public static Device GetDeviceInfo(string database, string table, string manufacturer, string model, string connection)
        {
            Device device = new Device();
            using (SqliteConnection conn = new SqliteConnection(connection))
            {
                conn.Open();
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    // The order of columns here fixes the indexes read below.
                    cmd.CommandText = "SELECT Manuf, Mod, Sysname, INs, OUTs, Power, Options, Type, Options_Hard, User, Comment, Width, Height, Depth FROM '" + table + "' WHERE upper(Model) = @Model";
                    // Both sides are upper-cased, so "x1" finds a row stored as "X1"; the .NET
                    // side upper-cases with the current culture.
                    cmd.Parameters.AddWithValue("@Model", model.ToUpper());
                    cmd.CommandType = CommandType.Text;
                    string[] subs;
                    using (var reader = cmd.ExecuteReader())
                    {
                        // With several matching rows only the first row is used.
                        if (!reader.Read())
                            throw new InvalidOperationException($"The device {model} is not in the table {table}.");
                        // Each column is read on its own, so an empty (NULL) column reads as "" and
                        // a '?' in a value stays in its field.
                        subs = Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? "" : reader.GetValue(i).ToString()!).ToArray();
                    }
                    cmd.ExecuteNonQuery();

                    // The subs indexes follow the SELECT column order, so adding or moving a
                    // column there means shifting every index below.
                    device.Manufacturer = subs[0];
                    device.Model = subs[1];
                    device.Sysname = subs[2];
                    device.INs = subs[3];
                    device.OUTs = subs[4];
                    // Power is the only column turned into a number; an empty or unparsable value
                    // becomes 0.0 through GetDouble.
                    device.Power = GetDouble(subs[5], 0.0);
                    device.SoftOptions = subs[6];
                    // BlockForm is filled from the Type column and HardOptions from Options_Hard,
                    // so the property names don't match the column names.
                    device.BlockForm = subs[7];
                    device.HardOptions = subs[8];
                    // FullName is built from the caller's arguments and BlockName from the stored
                    // row, so their case can differ: arguments "abc" and "x1" against a row with
                    // Manuf "ABC" and Mod "X1" give FullName "abcx1_1" and BlockName "ABCX1_1".
                    device.FullName = manufacturer + model + "_1";
                    device.BlockName = device.Manufacturer + device.Model + "_1";
                    device.User = subs[9];
                    device.Comment = subs[10];
                    device.Width = subs[11];
                    device.Height = subs[12];
                    device.Depth = subs[13];
                }
                conn.Close();
            }
            return device;
        }
        /// <summary>
        /// Finds a hardware option whose OptName matches the model argument, ignoring case; the
        /// manufacturer argument is not part of the match.
        /// </summary>
        public static HardOption GetHardOption(string connection, string manufacturer, string model)
        {
            HardOption option = new HardOption();
            using (SqliteConnection conn = new SqliteConnection(connection))
            {
                conn.Open();

                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "select * from Options_Hard WHERE upper(OptName) = @OptName";
                    cmd.Parameters.AddWithValue("@OptName", model.ToUpper());
                    cmd.CommandType = CommandType.Text;
                    SqliteDataReader reader = cmd.ExecuteReader();

                    // Every matching row overwrites the same object, so the last row read wins;
                    // with no match the fresh HardOption comes back with its default values.
                    while (reader.Read())
                    {
                       
                        // A NULL column is a DBNull, whose ToString gives "", so missing values
                        // arrive as empty strings rather than null.
                        option.Manufacturer = reader["Manufacturer"].ToString();
                        option.Model = reader["Model"].ToString();
                        option.INs = reader["INs"].ToString();
                        option.OUTs = reader["OUTs"].ToString();
                        option.Comment = reader["Comment"].ToString();
                        option.Power = reader["Power"].ToString();
                        option.OptName = reader["OptName"].ToString();
                    }
                }
                conn.Close();
            }
            return option;
        }
        /// <summary>
        /// Parses a number that may use either a comma or a dot as its decimal mark; value must not
        /// be null, because Replace runs before any check.
        /// </summary>
        public static double GetDouble(string value, double defaultValue)
        {
            // Turning commas into dots makes "1,5" read as 1.5, but it also means "1,234.5"
            // becomes "1.234.5", which fails to parse and yields defaultValue.
            value = value.Replace(",", ".");
            double result;

            // The NumberFormatInfo fixes "." as the decimal separator, so the result does not
            // depend on the machine's culture.
            if (!Double.TryParse(value, NumberStyles.Any, new NumberFormatInfo() { NumberDecimalSeparator = "." }, out result))
            {
                result = defaultValue;
            }
            return result;
        }
        /// <summary>
        /// Deletes every row in the table whose Model equals the given model; a null model is bound
        /// as "".
        /// </summary>
        public static void RemoveDeviceFromTable(string addressOfBases, string database, string table, string model)
        {
            // The file path is folder plus base name plus ".xml", e.g. folder "bases" and base
            // "main" give "Data Source=bases/main.xml;" on a system whose separator is "/".
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + System.IO.Path.Combine(addressOfBases, $"{database}.xml") + ";"))
            {
                conn.Open();
                using var cmd = conn.CreateCommand();
                // Unlike the lookups, this comparison uses no upper() or COLLATE NOCASE, so it
                // applies whatever collation the Model column itself declares.
                cmd.CommandText = string.Format("DELETE FROM '{0}' WHERE Model=@Model", table);
                cmd.Parameters.AddWithValue("@Model", model ?? string.Empty);
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }
        /// <summary>
        /// Inserts one Device row into the named table in the file built from folder and base name.
        /// </summary>
        public static void InsertDeviceToTable(string addressOfBases, string database, string table, Device dv)
        {
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + System.IO.Path.Combine(addressOfBases, $"{database}.xml") + ";"))
            {
                conn.Open();
                string sql = "INSERT INTO '" + table + "' (Manufacturer, Model, Comment, Manuf, Mod, Sysname, INs, OUTs, Width, Height, Depth, Power, Options, Options_Hard) VALUES (@Manufacturer, @Model, @Comment, @Manuf, @Mod, @Sysname, @INs, @OUTs, @Width, @Height, @Depth, @Power, @Options, @Options_Hard)";
                using (SqliteCommand command = new SqliteCommand(sql, conn))
                {
                    // Manufacturer and Model are each written twice, into Manufacturer/Manuf and
                    // Model/Mod, so that both column pairs hold the same values.
                    command.Parameters.AddWithValue("@Manufacturer", dv.Manufacturer ?? "");
                    command.Parameters.AddWithValue("@Model", dv.Model ?? "");
                    command.Parameters.AddWithValue("@Comment", dv.Comment ?? "");
                    command.Parameters.AddWithValue("@Manuf", dv.Manufacturer ?? "");
                    command.Parameters.AddWithValue("@Mod", dv.Model ?? "");
                    command.Parameters.AddWithValue("@Sysname", dv.Sysname ?? "");
                    command.Parameters.AddWithValue("@INs", dv.INs ?? "");
                    command.Parameters.AddWithValue("@OUTs", dv.OUTs ?? "");
                    command.Parameters.AddWithValue("@Width", dv.Width ?? "");
                    command.Parameters.AddWithValue("@Height", dv.Height ?? "");
                    command.Parameters.AddWithValue("@Depth", dv.Depth ?? "");
                    // Power is bound as the Device's numeric value rather than a string.
                    command.Parameters.AddWithValue("@Power", dv.Power);
                    // A missing option list is stored as "No" rather than "", unlike the other
                    // text columns.
                    command.Parameters.AddWithValue("@Options", dv.SoftOptions ?? "No");
                    command.Parameters.AddWithValue("@Options_Hard", dv.HardOptions ?? "No");
                    command.ExecuteNonQuery();
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Writes the same columns as the other overload except Options and Options_Hard, which are
        /// left to the table's defaults.
        /// </summary>
        public static void InsertDeviceToTable(string addressOfBases, string database, string table, Device dv, string options, string? optionsHard)
        {
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + System.IO.Path.Combine(addressOfBases, $"{database}.xml") + ";"))
            {
                conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = string.Format("INSERT INTO '{0}' (Manufacturer,Model,Comment,Manuf,Mod,Sysname,INs,OUTs,Width,Height,Depth,Power) " +
                    "VALUES (@Manufacturer,@Model,@Comment,@Manuf,@Mod,@Sysname,@INs,@OUTs,@Width,@Height,@Depth,@Power)", table);
                cmd.Parameters.AddWithValue("@Manufacturer", dv.Manufacturer ?? string.Empty);
                cmd.Parameters.AddWithValue("@Model", dv.Model ?? string.Empty);
                cmd.Parameters.AddWithValue("@Comment", dv.Comment ?? string.Empty);
                cmd.Parameters.AddWithValue("@Manuf", dv.Manufacturer ?? string.Empty);
                cmd.Parameters.AddWithValue("@Mod", dv.Model ?? string.Empty);
                cmd.Parameters.AddWithValue("@Sysname", dv.Sysname ?? string.Empty);
                cmd.Parameters.AddWithValue("@INs", dv.INs ?? string.Empty);
                cmd.Parameters.AddWithValue("@OUTs", dv.OUTs ?? string.Empty);
                cmd.Parameters.AddWithValue("@Width", dv.Width ?? string.Empty);
                cmd.Parameters.AddWithValue("@Height", dv.Height ?? string.Empty);
                cmd.Parameters.AddWithValue("@Depth", dv.Depth ?? string.Empty);
                cmd.Parameters.AddWithValue("@Power", dv.Power);
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }
        /// <summary>
        /// Runs a caller-supplied query against the folder-plus-base ".xml" file and returns one
        /// column, named by whatToParse, from every row in order.
        /// </summary>
        public static List<string> ReturnList(string addressOfBases, string database, string command, string whatToParse)
        {
            List<string> myList = new List<string>();
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + System.IO.Path.Combine(addressOfBases, $"{database}.xml") + ";"))
            {
                conn.Open();
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = command;
                    cmd.CommandType = CommandType.Text;
                    SqliteDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        // Convert.ToString turns a NULL column into "", and a column name not
                        // present in the result makes the indexer throw.
                        myList.Add(Convert.ToString(reader[whatToParse]));
                    }
                    
                    conn.Close();
                }
                return myList;
            }
        }
        /// <summary>
        /// Same as the folder-and-base overload, but addressOfFile is used directly as the data
        /// source path.
        /// </summary>
        public static List<string> ReturnList(string addressOfFile, string command, string whatToParse, bool Check)
        {
            List<string> myList = new List<string>();
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + addressOfFile  + ";"))
            {
                conn.Open();
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = command;
                    cmd.CommandType = CommandType.Text;
                    SqliteDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        myList.Add(Convert.ToString(reader[whatToParse]));
                    }

                    conn.Close();
                }
                return myList;
            }
        }
        /// <summary>
        /// Reports whether at least one row in the table has this Model, comparing with SQLite's
        /// NOCASE collation so "x1" and "X1" count as the same.
        /// </summary>
        public static bool CheckIfDeviceExistsInTable(string addressOfBases, string database, string table, string Device)
        {
            int count;
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + System.IO.Path.Combine(addressOfBases, $"{database}.xml") + ";"))
            {
                conn.Open();
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = string.Format("SELECT count(*) FROM '{0}' WHERE Model = @Model COLLATE NOCASE", table);
                    cmd.Parameters.AddWithValue("@Model", Device ?? string.Empty);
                    cmd.CommandType = CommandType.Text;
                    // count(*) comes back from ExecuteScalar as a 64-bit integer and is narrowed
                    // with Convert.ToInt32.
                    count = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
            return count > 0 ? true : false;
        }
        /// <summary>
        /// Same column-to-list reading as the other ReturnList overloads, but it takes a full
        /// connection string instead of a path.
        /// </summary>
        public static List<string> ReturnList(string connection, string command, string whatToParse)
        {
            List<string> myList = new List<string>();
            using (SqliteConnection conn = new SqliteConnection(connection))
            {
                conn.Open();
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = command;
                    cmd.CommandType = CommandType.Text;
                    SqliteDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        myList.Add(Convert.ToString(reader[whatToParse]));
                    }
                    
                    conn.Close();
                }
                return myList;
            }
        }
        /// <summary>
        /// Same lookup and last-row-wins mapping as the other GetHardOption overload, with the
        /// connection string moved to third place.
        /// </summary>
        public static HardOption GetHardOption(string manufacturer, string model, string connection, bool t)
        {
            HardOption option = new HardOption();
            using (SqliteConnection conn = new SqliteConnection(connection))
            {
                conn.Open();

                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "select * from Options_Hard WHERE upper(OptName) = @OptName";
                    cmd.Parameters.AddWithValue("@OptName", model.ToUpper());
                    cmd.CommandType = CommandType.Text;
                    SqliteDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        option.Manufacturer = reader["Manufacturer"].ToString();
                        option.Model = reader["Model"].ToString();
                        option.INs = reader["INs"].ToString();
                        option.OUTs = reader["OUTs"].ToString();
                        option.Comment = reader["Comment"].ToString();
                        option.Power = reader["Power"].ToString();
                        option.OptName = reader["OptName"].ToString();
                    }
                }
                conn.Close();
            }
            return option;
        }
        /// <summary>
        /// Maps every row of a caller-supplied query to a new HardOption; the query must return
        /// Manufacturer, Model, INs, OUTs, Comment, Power and OptName columns, or the indexers
        /// throw.
        /// </summary>
        public static List<HardOption> GetHardOptions(string connection, string command)
        {
            List<HardOption> options = new List<HardOption>();
            using (SqliteConnection conn = new SqliteConnection(connection))
            {
                conn.Open();

                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = command;
                    cmd.CommandType = CommandType.Text;
                    SqliteDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        HardOption option = new HardOption();
                        option.Manufacturer = reader["Manufacturer"].ToString();
                        option.Model = reader["Model"].ToString();
                        option.INs = reader["INs"].ToString();
                        option.OUTs = reader["OUTs"].ToString();
                        option.Comment = reader["Comment"].ToString();
                        option.Power = reader["Power"].ToString();
                        option.OptName = reader["OptName"].ToString();
                        options.Add(option);
                    }
                }
                conn.Close();
            }
            return options;
        }
        /// <summary>
        /// Adds one row to Options_Hard, filling Width, Height and Depth with '0' and
        /// Counter_Options with 'No' as fixed literals.
        /// </summary>
        public static void CreateHardOption(string connection, HardOption ho)
        {
            using (SqliteConnection conn = new SqliteConnection(connection))
            {
                conn.Open();
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    // Parameters are bound before any command text is set, so both insert attempts
                    // below reuse the same values.
                    cmd.Parameters.AddWithValue("@Manufacturer", ho.Manufacturer ?? string.Empty);
                    cmd.Parameters.AddWithValue("@Model", ho.Model ?? string.Empty);
                    cmd.Parameters.AddWithValue("@Comment", ho.Comment ?? string.Empty);
                    cmd.Parameters.AddWithValue("@Manuf", ho.Manufacturer ?? string.Empty);
                    cmd.Parameters.AddWithValue("@Mod", ho.Model ?? string.Empty);
                    cmd.Parameters.AddWithValue("@OptName", ho.OptName ?? string.Empty);
                    cmd.Parameters.AddWithValue("@INs", ho.INs ?? string.Empty);
                    cmd.Parameters.AddWithValue("@OUTs", ho.OUTs ?? string.Empty);
                    cmd.Parameters.AddWithValue("@Power", ho.Power ?? string.Empty);

                    try
                    {
                        // The first attempt names a column "Heigth"; if this insert throws for any
                        // reason, the same row is inserted again with the column named "Height".
                        cmd.CommandText = "INSERT INTO Options_Hard (Manufacturer,Model,Comment,Manuf,Mod,OptName,INs,OUTs,Width,Heigth,Depth,Power,Counter_Options) " +
                        "VALUES (@Manufacturer,@Model,@Comment,@Manuf,@Mod,@OptName,@INs,@OUTs,'0','0','0',@Power,'No')";
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }
                    catch
                    {
                        cmd.CommandText = "INSERT INTO Options_Hard (Manufacturer,Model,Comment,Manuf,Mod,OptName,INs,OUTs,Width,Height,Depth,Power,Counter_Options) " +
                        "VALUES (@Manufacturer,@Model,@Comment,@Manuf,@Mod,@OptName,@INs,@OUTs,'0','0','0',@Power,'No')";
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }

                }
                conn.Close();
            }
        }
        /// <summary>
        /// Finds a software option in the Options table by OptName, ignoring case; as with the
        /// hardware lookups, the last matching row wins and the manufacturer argument is not used.
        /// </summary>
        public static SoftOption GetSoftOption(string manufacturer, string model, string connection)
        {
            SoftOption option = new SoftOption();
            using (SqliteConnection conn = new SqliteConnection(connection))
            {
                conn.Open();

                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "select * from Options WHERE upper(OptName) = @OptName";
                    cmd.Parameters.AddWithValue("@OptName", model.ToUpper());
                    cmd.CommandType = CommandType.Text;
                    SqliteDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        option.Manufacturer = reader["Manufacturer"].ToString();
                        option.Model = reader["Model"].ToString();
                        option.Comment = reader["Comment"].ToString();
                        option.OptName = reader["OptName"].ToString();
                    }
                }
                conn.Close();
            }
            return option;
        }
        /// <summary>
        /// Maps every row of a caller-supplied query to a new SoftOption; the query must return
        /// Manufacturer, Model, Comment and OptName.
        /// </summary>
        public static List<SoftOption> GetSoftOptions(string connection, string command)
        {
            List<SoftOption> options = new List<SoftOption>();
            using (SqliteConnection conn = new SqliteConnection(connection))
            {
                conn.Open();

                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = command;
                    cmd.CommandType = CommandType.Text;
                    SqliteDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        SoftOption option = new SoftOption();
                        option.Manufacturer = reader["Manufacturer"].ToString();
                        option.Model = reader["Model"].ToString();
                        option.Comment = reader["Comment"].ToString();
                        option.OptName = reader["OptName"].ToString();
                        options.Add(option);
                    }
                }
                conn.Close();
            }
            return options;
        }
        /// <summary>
        /// Adds one row to the Options table; string.Format places the table name "Options" and the
        /// Counter_Options value 'No' into the SQL text, while the four option fields are bound as
        /// parameters with null stored as "".
        /// </summary>
        public static void CreateSoftOption(string connection, SoftOption ho)
        {
            using (SqliteConnection conn = new SqliteConnection(connection))
            {
                conn.Open();
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = string.Format("INSERT INTO '{0}' (Manufacturer, Model, OptName, Comment, Counter_Options) " +
                       "VALUES (@Manufacturer,@Model,@OptName,@Comment,'{1}')", "Options", "No");
                    cmd.Parameters.AddWithValue("@Manufacturer", ho.Manufacturer ?? string.Empty);
                    cmd.Parameters.AddWithValue("@Model", ho.Model ?? string.Empty);
                    cmd.Parameters.AddWithValue("@OptName", ho.OptName ?? string.Empty);
                    cmd.Parameters.AddWithValue("@Comment", ho.Comment ?? string.Empty);
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();

                }
                conn.Close();
            }
        }
    }
}
