/*
 * Describes which databases and tables are to be copied, and copies those tables from a source
 * provider to a target provider. The constructor builds two groups of DbInfo entries with fixed
 * table lists. Init loads the connection list separately. FromProvider and ToProvider must be set
 * on each DbInfo before DbTypeInfo.ImportDbs runs. ImportDbs walks the group's entries, reads each
 * listed table into a DataSet, creates or empties the target table, and then passes the whole set
 * to the target provider while forwarding its progress events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using JALDERO.DB.Interface;
using JALDERO.DB.Provider.OleDb;
using JALDERO.DB.Provider.SQLite;

namespace JALDERO.DbMigration
{
    /// <summary>
    /// Class containing info about databases, instead of the Registry.
    /// </summary>

	public class DbConnections
	{
		/// <summary>
		/// Stays null until Init has run.
		/// </summary>
		public List<IFlConnection> Connections { get; private set; }
	    public List<DbTypeInfo> DbTypes { get; private set; }

		public DbConnections()
		{
		    SetDbTypes();
		}

        private void SetDbTypes()
        {
            DbTypes = new List<DbTypeInfo>();

            //ProjectDB
            string[] projectTables = { "Control", "DBSettings", "DBUsers", "PositionCouplings", "Positions", "ProjectFolders", "ProjectSubPaths", "Projects", "UserProjectSync" };
            // Only this group sets PrimaryAutoInc, so only its Id columns are marked
            // auto-increment during import; the load group keeps the default false.
            var dbiProject = new DbTypeInfo { Name = "Projektverwaltung", PrimaryAutoInc = true };
            DbInfo dbi = new DbInfo { DbType = FldbProviderFactory.DbType.ProjectDb, TableNames = projectTables };
            dbiProject.Add(dbi);
            DbTypes.Add(dbiProject);


            //LoadDBs
            var dbiLoad = new DbTypeInfo { Name = "Lasten" };
            string[] loadTables = { "Control", "LoadCategories", "Loads", "LoadTableDefs", "LoadTableGroups", "Units" };
            string[] extraTables = { "Favorites", "Members", "MembersDATA", "Sources", "Templates", "TemplatesDATA" };

            //DB_lib
            dbi = new DbInfo { DbType = FldbProviderFactory.DbType.LoadLibDb, TableNames = loadTables };
            dbiLoad.Add(dbi);

            //DB_lib_din
            dbi = new DbInfo { DbType = FldbProviderFactory.DbType.LoadLibDinDb, TableNames = loadTables };
            dbiLoad.Add(dbi);

            //DB_lib_oenorm
            dbi = new DbInfo { DbType = FldbProviderFactory.DbType.LoadLibOenormDb, TableNames = loadTables };
            dbiLoad.Add(dbi);

            //DB_lib_users
            dbi = new DbInfo { DbType = FldbProviderFactory.DbType.LoadLibUserDb, TableNames = loadTables.Union(extraTables) };
            dbiLoad.Add(dbi);

            DbTypes.Add(dbiLoad);
        }

	    /// <summary>
	    /// Each call replaces the list with a fresh snapshot from the factory.
	    /// </summary>
	    public void Init()
	    {
	        //Load Connections only when language is already initialized
	        Connections = FldbProviderFactory.GetConnections(false).ToList();

		}
    

    }


    /// <summary>
    /// Info for one Database.
    /// </summary>
	public class DbInfo
    {
        private List<string> _mTableNames;

        public FldbProviderFactory.DbType DbType { get; set; }
        public IFldbProvider FromProvider { get; set; }
        public IFldbProvider ToProvider { get; set; }

        public IEnumerable<string> TableNames
        {
            get { return _mTableNames; }
            // ToList copies the sequence, so a lazy Union is evaluated once here and later changes
            // to the source array are not seen; a null value throws from ToList.
            set { _mTableNames = value.ToList();  }
        }
    }

    /// <summary>
    /// Info for a group of Databases.
    /// </summary>
    public class DbTypeInfo
    {
        private readonly List<DbInfo> _mDbs = new List<DbInfo>();
        public string Name { get; set; }
        
        /// <summary>
        /// Set by ImportDbs; when several entries fail, only the last message is kept.
        /// </summary>
        public string ErrorInfo { get; set; }

        public bool PrimaryAutoInc{ get; set; }

        public override string ToString()
        {
            return Name;
        }

        public void Add(DbInfo dbi)
        {
            _mDbs.Add(dbi);
        }

        public IEnumerable<DbInfo> Dbs { get { return _mDbs; } }

        public event Progress ProgressStep;
        public event ProgressMax ProgressMaxStep;

        /// <summary>
        /// Copies every listed table of one entry in three phases: read all tables from the source,
        /// prepare each target table (create or empty), then write all rows with a single AddTables
        /// call.
        /// </summary>
        private void ImportOneDb(DbInfo dbi)
        {
            dbi.ToProvider.ProgressStep += ToProviderOnProgressStep;
            dbi.ToProvider.ProgressMaxStep += ToProviderOnProgressMaxStep;

            DataSet ds = new DataSet();

            foreach (var table in dbi.TableNames)
            {
                // A table missing in the source is skipped, and its target table is left as it is.
                if (!dbi.FromProvider.TableExist(table)) continue;

                DataTable dt = dbi.FromProvider.GetTableListSelect("SELECT * FROM "+table);
                dt.TableName = table;

                //set primary key
                DataColumn primaryCol = dt.Columns["Id"];
                // Id gets Unique and, when the group asks for it, AutoIncrement before CreateTable
                // receives "Id" as the key column name.
                if (primaryCol != null)
                {
                    primaryCol.Unique = true;
                    primaryCol.AutoIncrement = PrimaryAutoInc;
                }
                
                ds.Tables.Add(dt);

                if (!dbi.ToProvider.TableExist(dt))
                {
                    dbi.ToProvider.CreateTable(dt, true, "Id", null);
                }
                else
                {
                    // An existing target table is emptied first, so the import replaces rows
                    // instead of appending them.
                    dbi.ToProvider.ExecuteCommand("DELETE FROM " + table);
                }
            }

            // Runs only after the loop, so an exception in the loop leaves earlier target tables
            // created or emptied but not filled.
            dbi.ToProvider.AddTables(ds);

            dbi.ToProvider.ProgressStep -= ToProviderOnProgressStep;
            dbi.ToProvider.ProgressMaxStep -= ToProviderOnProgressMaxStep;
        }

        private void ToProviderOnProgressStep(int step)
        {
            ProgressStep?.Invoke(step);
        }

        private void ToProviderOnProgressMaxStep(int maxStep)
        {
            ProgressMaxStep?.Invoke(maxStep);
        }

        /// <summary>
        /// Keeps going after a failing entry, so the remaining entries are still imported; returns
        /// false if at least one entry threw.
        /// </summary>
        public bool ImportDbs()
        {
            bool ok = true;

            foreach (var dbi in Dbs)
            {
                try
                {
                    ImportOneDb(dbi);
                }
                catch (Exception ex)
                {
                    ok = false;
                    ErrorInfo = ex.Message;
                }
            }

            return ok;
        }
    }
}
