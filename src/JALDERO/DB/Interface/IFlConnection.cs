/*
 * Defines a read-only view of one connection element and the settable class the factory fills from
 * it; ToString returns PublicName, so a list bound to these objects shows that name.
 */
namespace JALDERO.DB.Interface
{
    /// <summary>
    /// Eine Verbindung, wie sie in der Verbindungsliste (Connections.XML) des Benutzers steht.
    /// </summary>
    public interface IFlConnection
    {
        /// <summary>
        /// Matched against the dbConnection and alternateDbConnection values of database entries.
        /// </summary>
        string Guid { get; }
        string PublicName { get; }
        string Provider { get; }
        string ServerName { get; }
        bool UseAlias { get; }
        string Path2Db { get; }
        string User { get; }
        string Password { get; }
        /// <summary>
        /// 0 when the element is missing or not a number.
        /// </summary>
        int Port { get; }
        string ServiceName { get; }
        bool IntegratedSecurity { get; }
        /// <summary>
        /// Appended to the database name as is, so it carries its leading dot.
        /// </summary>
        string DbFileExtension { get; }
    }

    /// <summary>
    /// Eine aus der Verbindungsliste gelesene Verbindung.
    /// </summary>
    public class FlConnection : IFlConnection
    {
        public string Guid { get; set; }
        public string PublicName { get; set; }
        public string Provider { get; set; }
        public string ServerName { get; set; }
        public bool UseAlias { get; set; }
        public string Path2Db { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public int Port { get; set; }
        public string ServiceName { get; set; }
        public bool IntegratedSecurity { get; set; }
        public string DbFileExtension { get; set; }

        public override string ToString()
        {
            return PublicName;
        }
    }
}
