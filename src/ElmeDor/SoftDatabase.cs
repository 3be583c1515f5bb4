/*
 * Static helpers run caller-supplied SQL text against a SQLite database named by a connection
 * string, and each call opens and closes its own connection. RunQuery executes a statement that
 * returns no rows. ReturnValue reads the first cell of the first row as text. The other Return
 * methods read rows one at a time and copy named columns into string fields of new list items. The
 * list readers catch every exception and return the rows gathered before it, so an empty or short
 * list can mean either no matches or a failure. ReturnParameters calls ReturnValue once per row to
 * resolve an id.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using ElmeDor.Classes;
using System.Data;

namespace ElmeDor;

public static class SoftDatabase
    {
    // Выполнение запроса в БД
    public static void RunQuery(string connection, string command)
        {
        // Every failure is discarded, from opening the connection to running the statement, so the
        // caller cannot tell whether the statement took effect.
        try
            {
            using (var conect = new SqliteConnection(connection))
                {
                conect.Open();
                using (var comm = conect.CreateCommand())
                    {
                    comm.CommandText = command;
                    comm.CommandType = CommandType.Text;
                    // The affected-row count from ExecuteNonQuery is ignored, and the method
                    // returns nothing.
                    comm.ExecuteNonQuery();
                    }
                // The using block still disposes the connection if an exception skips this
                // explicit Close.
                conect.Close();
                }
            }
        catch (Exception)
            {
            return;
            }
        }
    
     // Выполнение запроса в БД для поиска и возвращения какого-либо значения
    public static string ReturnValue(string connection, string command)
        {
        string value;

        using (var conect = new SqliteConnection(connection))
            {
            // Open sits outside the try, so a database that cannot be opened throws to the caller
            // instead of producing an empty string.
            conect.Open();
            using (var comm = conect.CreateCommand())
                {
                comm.CommandText = command;
                comm.CommandType = CommandType.Text;

                try
                    {
                    // ExecuteScalar gives the first column of the first row, or null when the
                    // query finds no row. In that case ToString throws and the catch turns it into
                    // an empty string. A database NULL comes back as DBNull, whose text is also
                    // empty, so both cases look the same to the caller.
                    value = comm.ExecuteScalar()!.ToString()!;
                    }
                catch (Exception)
                    {
                    value = "";
                    }
                }
            conect.Close();
            }

        return value;
        }
    
     // Выполнение запроса в БД для поиска и возвращения какого-либо значения
    public static List<string> ReturnList(string connection, string command, string whatToParse)
        {
        // Holds one string per row, taken from the column named by whatToParse, in the order the
        // reader returns them.
        List<string> paths = new List<string>();
        
        try
            {
            using (var conect = new SqliteConnection(connection))
                {
                conect.Open();
                using (var comm = conect.CreateCommand())
                    {
                    comm.CommandText = command;
                    comm.CommandType = CommandType.Text;

                    SqliteDataReader reader = comm.ExecuteReader();
                    while (reader.Read())
                        {
                        // Convert.ToString turns a DBNull cell into an empty string. If
                        // whatToParse names no column in the result, the indexer throws and the
                        // rows read so far are returned.
                        paths.Add(Convert.ToString(reader[whatToParse])!);
                        }
                    conect.Close();
                    }
                }
            return paths;
            }
        catch (Exception)
            {
            // Returns the rows added before the exception, which may be none.
            return paths;
            }
        }
    
     // Выполнение запроса в БД для поиска и возвращения списка параметров
    public static List<Parameter> ReturnParameters(string connection, string command)
        {
        List<Parameter> listOfParameters = new List<Parameter>();
        try
            {
            using (var conect = new SqliteConnection(connection))
                {
                conect.Open();
                using (var comm = conect.CreateCommand())
                    {
                    comm.CommandText = command;
                    comm.CommandType = CommandType.Text;

                    SqliteDataReader reader = comm.ExecuteReader();
                    while (reader.Read())
                        {
                        // The query must return manufacturer, model, value and parameter columns,
                        // or the first row throws and an empty list comes back.
                        Parameter parameter = new Parameter();
                        parameter.Manufacturer = reader["manufacturer"].ToString()!;
                        parameter.Model = reader["model"].ToString()!;
                        parameter.Value = reader["value"].ToString()!;
                        // The parameter column holds an id, and its name is looked up in the
                        // Parameters table through a second connection that ReturnValue opens
                        // while this reader is still open. Single quotes are doubled so the id
                        // stays inside the SQL string literal; for example, 4'2 becomes '4''2'. An
                        // id with no match leaves ParameterForeign empty.
                        parameter.ParameterForeign = ReturnValue(connection, string.Format("SELECT parameter FROM Parameters WHERE id='{0}'", reader["parameter"].ToString()!.Replace("'", "''")));

                        listOfParameters.Add(parameter);
                        }
                    conect.Close();
                    }
                }
            return listOfParameters;
            }
        catch (Exception)
            {
            return listOfParameters;
            }
        }
    
     // Выполнение запроса в БД для поиска и возвращения списка аналогов
    public static List<Analog> ReturnAnalogs(string connection, string command)
        {
        List<Analog> listOfAnalogs = new List<Analog>();
        try
            {
            using (var conect = new SqliteConnection(connection))
                {
                conect.Open();
                using (var comm = conect.CreateCommand())
                    {
                    comm.CommandText = command;
                    comm.CommandType = CommandType.Text;

                    SqliteDataReader reader = comm.ExecuteReader();
                    while (reader.Read())
                        {
                        Analog analog = new Analog();
                        // Each row pairs two manufacturer and model combinations, read from the
                        // columns manufacturer1, model1, manufacturer2 and model2.
                        analog.Manufacturer1 = reader["manufacturer1"].ToString()!;
                        analog.Model1 = reader["model1"].ToString()!;
                        analog.Manufacturer2 = reader["manufacturer2"].ToString()!;
                        analog.Model2 = reader["model2"].ToString()!;

                        listOfAnalogs.Add(analog);
                        }
                    conect.Close();
                    }
                }
            return listOfAnalogs;
            }
        catch (Exception)
            {
            return listOfAnalogs;
            }
        }
    
     // Выполнение запроса в БД для поиска и возвращения списка комплектов
    public static List<Kit> ReturnKits(string connection, string command)
        {
        List<Kit> listOfKits = new List<Kit>();
        try
            {
            using (var conect = new SqliteConnection(connection))
                {
                conect.Open();
                using (var comm = conect.CreateCommand())
                    {
                    comm.CommandText = command;
                    comm.CommandType = CommandType.Text;

                    SqliteDataReader reader = comm.ExecuteReader();
                    while (reader.Read())
                        {
                        Kit kit = new Kit();
                        // Every value is kept as text, the id included, so callers compare or
                        // parse it themselves.
                        kit.ID = reader["id"].ToString()!;
                        kit.KitTitle = reader["kit_title"].ToString()!;
                        kit.KitVersion = reader["kit_version"].ToString()!;

                        listOfKits.Add(kit);
                        }
                    conect.Close();
                    }
                }
            return listOfKits;
            }
        catch (Exception)
            {
            return listOfKits;
            }
        }
    
     // Выполнение запроса в БД для поиска и возвращения списка устройств
    public static List<KitDevice> ReturnKitsDevices(string connection, string command)
        {
        List<KitDevice> listOfDevices = new List<KitDevice>();
        try
            {
            using (var conect = new SqliteConnection(connection))
                {
                conect.Open();
                using (var comm = conect.CreateCommand())
                    {
                    comm.CommandText = command;
                    comm.CommandType = CommandType.Text;

                    SqliteDataReader reader = comm.ExecuteReader();
                    while (reader.Read())
                        {
                        KitDevice device = new KitDevice();
                        // The columns id, kit_id, manufacturer, model and quantity must all be in
                        // the result. Quantity stays a string and is not checked as a number.
                        device.ID = reader["id"].ToString()!;
                        device.KitID = reader["kit_id"].ToString()!;
                        device.Manufacturer = reader["manufacturer"].ToString()!;
                        device.Model = reader["model"].ToString()!;
                        device.Quantity = reader["quantity"].ToString()!;

                        listOfDevices.Add(device);
                        }
                    conect.Close();
                    }
                }
            return listOfDevices;
            }
        catch (Exception)
            {
            return listOfDevices;
            }
        }
    
     // Выполнение запроса в БД для поиска и возвращения о доп.комплектующих
    public static List<KitAdditional> ReturnKitsAdditional(string connection, string command)
        {
        List<KitAdditional> listOfAdditionals = new List<KitAdditional>();
        try
            {
            using (var conect = new SqliteConnection(connection))
                {
                conect.Open();
                using (var comm = conect.CreateCommand())
                    {
                    comm.CommandText = command;
                    comm.CommandType = CommandType.Text;

                    SqliteDataReader reader = comm.ExecuteReader();
                    while (reader.Read())
                        {
                        KitAdditional addition = new KitAdditional();
                        // Same shape as ReturnKitsDevices, but with a free-text description column
                        // in place of manufacturer and model.
                        addition.ID = reader["id"].ToString()!;
                        addition.KitID = reader["kit_id"].ToString()!;
                        addition.Description = reader["description"].ToString()!;
                        addition.Quantity = reader["quantity"].ToString()!;

                        listOfAdditionals.Add(addition);
                        }
                    conect.Close();
                    }
                }
            return listOfAdditionals;
            }
        catch (Exception)
            {
            // As in the other list readers, a failure partway through returns the items read so
            // far.
            return listOfAdditionals;
            }
        }
    }
