// The typed DataSet of Database1.sdf and its table adapters, written by hand in place of the
// designer-generated ones. The database is reached through System.Data.SqlServerCe.
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;

namespace QUARIRIX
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

namespace QUARIRIX.Database1DataSetTableAdapters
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

        // The number of rows with this nome.
        public object SearchByName(string nome)
        {
            using (SqlCeConnection connection = Open())
            using (SqlCeCommand command = new SqlCeCommand("SELECT COUNT(*) FROM AllenamentiEseguiti WHERE nome = @nome", connection))
            {
                command.Parameters.AddWithValue("@nome", nome);
                return Convert.ToInt32(command.ExecuteScalar());
            }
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

        // Opens the database, creating its table if the file is new (Database1.sql is embedded).
        static SqlCeConnection Open()
        {
            SqlCeConnection connection = new SqlCeConnection(Properties.Settings.Default.Database1ConnectionString);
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

    public class AllenamentiDaEseguireTableAdapter
    {
        public bool ClearBeforeFill { get; set; }
    }
}
