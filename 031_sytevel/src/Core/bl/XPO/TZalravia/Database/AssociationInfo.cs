using System;

using sytevel.Common.Core.Xpo;

namespace sytevel.Core.bl.XPO.TZalravia.Database
{
    /// <summary>
    /// Klasse, die eine Assoziation kapselt:
    /// </summary>
    public sealed class AssociationInfo
    {
        #region Constructors
        /// <summary>
        /// Initialisiert eine Instanz der Klasse <see cref="AssociationInfo"/>.
        /// </summary>
        /// <param name="sourceType">Typ ausgehende Klasse</param>
        /// <param name="sourceTableName">Tabelle ausgehende Klasse</param>
        /// <param name="sourceColumnName">Spalte mit Fremdschlüssel</param>
        /// <param name="destinationType">Typ verbundene Klasse</param>
        /// <param name="destinationtableName">Tabelle verbundene Klasse</param>
        public AssociationInfo(Type sourceType, string sourceTableName, string sourceColumnName, Type destinationType, string destinationtableName)
        {
            this.SourceType = sourceType;
            this.SourceTableName = sourceTableName;
            this.SourceColumnName = sourceColumnName;
            this.DestinationType = destinationType;
            this.DestinationTableName = destinationtableName;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gibt Typ ausgehende Klasse
        /// </summary>
        /// <value>
        /// The type of the source.
        /// </value>
        public Type SourceType { get; private set; }
        /// <summary>
        /// Gibt Typ verbundene Klasse 
        /// </summary>
        /// <value>
        /// The type of the destination.
        /// </value>
        public Type DestinationType { get; private set; }
        /// <summary>
        /// Gibt Tabelle ausgehende Klasse
        /// </summary>
        /// <value>
        /// The name of the source table.
        /// </value>
        public string SourceTableName { get; private set; }
        /// <summary>
        /// Gibt Spalte mit Fremdschlüssel
        /// </summary>
        /// <value>
        /// The name of the source column.
        /// </value>
        public string SourceColumnName { get; private set; }
        /// <summary>
        /// Gibt Tabelle verbundenen Klasse
        /// </summary>
        /// <value>
        /// The name of the destination table.
        /// </value>
        public string DestinationTableName { get; private set; }
        /// <summary>
        /// Gibt an, ob Klasse ausgehende Klasse ein Nachfahre von DBEntity ist.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is source database entity; otherwise, <c>false</c>.
        /// </value>
        public bool IsSourceDBEntity
        {
            get
            {
                // IsSubclassOf is false for DBEntity itself, so a type that is exactly DBEntity
                // gets the "Identity" column.
                return this.SourceType.IsSubclassOf(typeof(DB.DBEntity));
            }
        }

        /// <summary>
        /// Gibt an, ob Klasse verbundenen Klasse ein Nachfahre von DBEntity ist.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is destination database entity; otherwise, <c>false</c>.
        /// </value>
        public bool IsDestinationDBEntity
        {
            get
            { return this.DestinationType.IsSubclassOf(typeof(DB.DBEntity)); }
        }
        /// <summary>
        /// Gibt den Namen der Identitätsspalte
        /// </summary>
        /// <value>
        /// The source identity column name.
        /// </value>
        public string SourceIdentityColumName
        {
            get
            {
                // Subclasses of DBEntity are keyed by UOID. Every other type is keyed by Identity.
                if (this.IsSourceDBEntity)
                {
                    return "UOID";
                }
                else
                {
                    return "Identity";
                }
            }
        }
        /// <summary>
        /// Gibt den Namen der Identitätsspalte
        /// </summary>
        /// <value>
        /// The destination identity column name.
        /// </value>
        public string DestinationIdentityColumName
        {
            get
            {
                if (this.IsDestinationDBEntity)
                {
                    return "UOID";
                }
                else
                {
                    return "Identity";
                }
            }
        }


        #endregion

        #region Methods

        #region Public Methods
        /// <summary>
        /// Gibt SQL Befehl zum Zählen zurück
        /// </summary>
        /// <returns></returns>
        public string GetSQLCountCommand()
        {
            string retVal = string.Empty;

            try
            {
                if (this.IsSourceDBEntity)
                {
                    // The LEFT JOIN with b.key IS NULL finds links whose target row is missing.
                    // Null and empty foreign keys are not counted as broken. For DBEntity sources
                    // the count is limited to rows of this ObjectType, because several classes
                    // share one table.
                    retVal = string.Format(
                       "SELECT COUNT(*) AS COUNTER FROM \"{0}\" a LEFT OUTER JOIN \"{1}\" b ON a.\"{2}\" = b.\"{3}\" WHERE a.\"ObjectType\" = {4} AND b.\"{3}\" IS NULL AND a.\"{2}\" IS NOT NULL AND a.\"{2}\" <> '';",
                         this.SourceTableName,
                        this.DestinationTableName,
                         this.SourceColumnName,
                        this.DestinationIdentityColumName,
                        this.GetSourceObjectType());
                }
                else
                {
                    retVal = string.Format(
                    "SELECT COUNT(*) AS COUNTER FROM \"{0}\" a LEFT OUTER JOIN \"{1}\" b ON a.\"{2}\" = b.\"{3}\" WHERE b.\"{3}\" IS NULL AND a.\"{2}\" IS NOT NULL AND a.\"{2}\" <> '';",
                      this.SourceTableName,
                     this.DestinationTableName,
                      this.SourceColumnName,
                     this.DestinationIdentityColumName);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return retVal;
        }

        /// <summary>
        /// Gibt SQL Befehl zum Auswählen zurück.
        /// </summary>
        /// <returns></returns>
        public string GetSQLSelectCommand()
        {
            string retVal = string.Empty;

            try
            {
                if (this.IsSourceDBEntity)
                {
                    // Placeholder {5} is the source key column, so every result row pairs a source
                    // identity with the missing target identity.
                    retVal = string.Format(
                        "SELECT a.\"{5}\" AS \"SOURCEIDENTITY\", a.\"{2}\" AS \"DESTINATIONIDENTITY\"  FROM \"{0}\" a LEFT OUTER JOIN \"{1}\" b ON a.\"{2}\" = b.\"{3}\" WHERE a.\"ObjectType\" = {4} AND b.\"{3}\" IS NULL AND a.\"{2}\" IS NOT NULL AND a.\"{2}\" <> '';",
                         this.SourceTableName,
                         this.DestinationTableName,
                         this.SourceColumnName,
                         this.DestinationIdentityColumName,
                         this.GetSourceObjectType(),
                         this.SourceIdentityColumName);
                }
                else
                {
                    retVal = string.Format(
                         "SELECT a.\"{4}\" AS \"SOURCEIDENTITY\", a.\"{2}\" AS \"DESTINATIONIDENTITY\" FROM \"{0}\" a LEFT OUTER JOIN \"{1}\" b ON a.\"{2}\" = b.\"{3}\" WHERE b.\"{3}\" IS NULL AND a.\"{2}\" IS NOT NULL AND a.\"{2}\" <> '';",
                          this.SourceTableName,
                          this.DestinationTableName,
                          this.SourceColumnName,
                          this.DestinationIdentityColumName,
                          this.SourceIdentityColumName);
                }
            }

            catch (Exception)
            {
                throw;
            }
            return retVal;
        }
        /// <summary>
        /// Gibt SQL Befehl zum Update zurück
        /// </summary>
        /// <returns></returns>
        public string GetSQLUpdateCommand()
        {
            string retVal = string.Empty;

            try
            {
                if (this.IsSourceDBEntity)
                {
                    // Placeholders {3} and {4} here are the source and destination key columns.
                    // This order is not the same as in the other two commands. For DBEntity
                    // sources the columns "_name" and "name_" are cleared together with the link
                    // column itself.
                    retVal = string.Format(
                        "UPDATE \"{0}\" SET \"_{2}\" = NULL, \"{2}\" = NULL, \"{2}_\" = NULL WHERE \"{3}\" IN (SELECT a.\"{3}\" FROM \"{0}\" a LEFT OUTER JOIN \"{1}\" b ON a.\"{2}\" = b.\"{4}\" WHERE a.\"ObjectType\" = {5} AND b.\"{4}\" IS NULL AND a.\"{2}\" IS NOT NULL AND a.\"{2}\" <> '');",
                        this.SourceTableName,
                        this.DestinationTableName,
                        this.SourceColumnName,
                        this.SourceIdentityColumName,
                        this.DestinationIdentityColumName,
                        this.GetSourceObjectType());
                }
                else
                {
                    // For types that are not DBEntity, only the foreign key column itself is set
                    // to NULL.
                    retVal = string.Format(
                        "UPDATE \"{0}\" SET \"{2}\" = NULL WHERE \"{3}\" IN (SELECT a.\"{3}\" FROM \"{0}\" a LEFT OUTER JOIN \"{1}\" b ON a.\"{2}\" = b.\"{4}\" WHERE b.\"{4}\" IS NULL AND a.\"{2}\" IS NOT NULL AND a.\"{2}\" <> '');",
                          this.SourceTableName,
                          this.DestinationTableName,
                          this.SourceColumnName,
                          this.SourceIdentityColumName,
                          this.DestinationIdentityColumName);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return retVal;
        }
        /// <summary>
        /// Gibt TZalravia Type der ausgehenden Klasse zurück
        /// </summary>
        /// <returns></returns>
        public int? GetSourceObjectType()
        {
            int? retVal = 0;

            try
            {
                // The object type number comes from the default TZalravia data layer. It is looked up
                // again each time a command is built.
                retVal = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().GetObjectType(this.SourceType);
            }
            catch (Exception)
            {
                throw;
            }
            return retVal;
        }
        #endregion

        #endregion
    }
}
