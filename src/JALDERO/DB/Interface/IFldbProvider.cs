using System.Collections.Generic;
using System.Data;

namespace JALDERO.DB.Interface
{
    /// <summary>
    /// Zugriff auf eine Datenbank eines Providers.
    /// </summary>
    public interface IFldbProvider
    {
        /// <summary>
        /// AddTables meldet jede geschriebene Zeile.
        /// </summary>
        event Progress ProgressStep;

        /// <summary>
        /// AddTables meldet vorab die Zahl aller zu schreibenden Zeilen.
        /// </summary>
        event ProgressMax ProgressMaxStep;

        string ServiceName { get; set; }

        bool IntegratedSecurity { get; set; }

        bool TableExist(string tableName);

        bool TableExist(DataTable table);

        DataTable GetTableListSelect(string sql);

        /// <summary>
        /// Legt die Tabelle mit den Spalten der DataTable an. Mit withPrimaryKey wird die Spalte
        /// primaryKey zum Primärschlüssel (AutoIncrement der Spalte: hochzählend); für jede Spalte in
        /// indexColumns wird ein Index angelegt.
        /// </summary>
        void CreateTable(DataTable table, bool withPrimaryKey, string primaryKey, IEnumerable<string> indexColumns);

        int ExecuteCommand(string sql);

        /// <summary>
        /// Schreibt alle Zeilen aller Tabellen des DataSets in die gleichnamigen Tabellen.
        /// </summary>
        void AddTables(DataSet ds);

        /// <summary>
        /// Die Verbindung lässt sich öffnen.
        /// </summary>
        bool CheckConnection();

        /// <summary>
        /// Die Verbindung lässt sich öffnen und die Datenbank hat die Tabelle Control.
        /// </summary>
        bool CheckUsable();

        /// <summary>
        /// Bringt die Datenbankdatei auf das Format des Providers.
        /// </summary>
        void Upgrade();
    }
}
