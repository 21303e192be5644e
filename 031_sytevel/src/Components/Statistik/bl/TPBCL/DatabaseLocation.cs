/*
 * Pairs a name with a connection string, both fixed at construction through private setters;
 * subclasses may override either getter.
 */
namespace sytevel.Components.Statistik.bl.TPBCL
{
    public class DatabaseLocation
    {
        public DatabaseLocation(string name, string connectionString)
        {
            this.Name = name;
            this.ConnectionString = connectionString;
        }

        public virtual string Name { get; private set; }
        public virtual string ConnectionString { get; private set; }
    }
}
