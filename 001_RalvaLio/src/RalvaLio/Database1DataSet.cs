// The typed DataSet of Database1.sdf and its table adapter, written by hand in place of the
// designer-generated ones. The database is reached through System.Data.SqlServerCe.
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;

namespace RalvaLio
{
    public class Database1DataSet : DataSet
    {
        public DataTable AllenamentiEseguiti { get; } = new DataTable("AllenamentiEseguiti");

        public Database1DataSet()
        {
            foreach (string column in new[] { "nome", "id_allenamento", "nome_file", "id_utente", "nome_utente", "uploaded" })
                AllenamentiEseguiti.Columns.Add(column);
            Tables.Add(AllenamentiEseguiti);
        }
    }
}

namespace RalvaLio.Database1DataSetTableAdapters
{
    public class AllenamentiEseguitiTableAdapter
    {
        const string Select = "SELECT * FROM AllenamentiEseguiti";

        public bool ClearBeforeFill { get; set; }

        public int Fill(DataTable table)
        {
            if (ClearBeforeFill) table.Clear();
            using (SqlCeConnection connection = Open())
            using (SqlCeDataAdapter adapter = new SqlCeDataAdapter(Select, connection))
                return adapter.Fill(table);
        }

        // Inserts the added rows, updates the modified ones and deletes the deleted ones.
        public int Update(Database1DataSet dataSet)
        {
            using (SqlCeConnection connection = Open())
            using (SqlCeDataAdapter adapter = new SqlCeDataAdapter(Select, connection))
            using (new SqlCeCommandBuilder(adapter))
                return adapter.Update(dataSet, "AllenamentiEseguiti");
        }

        // The number of rows with this id_allenamento.
        public int? SearchByID(string id)
        {
            using (SqlCeConnection connection = Open())
            using (SqlCeCommand command = new SqlCeCommand("SELECT COUNT(*) FROM AllenamentiEseguiti WHERE id_allenamento = @id", connection))
            {
                command.Parameters.AddWithValue("@id", id);
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        // Opens the database named in RalvaLio.exe.config (Database1.sdf in the working folder if it
        // names none), creating its table if the file is new (Database1.sql is embedded).
        static SqlCeConnection Open()
        {
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings["RalvaLio.Properties.Settings.Database1ConnectionString"];
            SqlCeConnection connection = new SqlCeConnection(setting?.ConnectionString ?? "Data Source=Database1.sdf");
            try
            {
                connection.Open();
                using (StreamReader schema = new StreamReader(typeof(AllenamentiEseguitiTableAdapter).Assembly.GetManifestResourceStream("Database1.sql")))
                using (SqlCeCommand command = new SqlCeCommand(schema.ReadToEnd(), connection))
                    command.ExecuteNonQuery();
                return connection;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }
    }
}
