/*
 * Abstract prescription case stored in its parent's table. Its InitCase and Calculate overrides
 * only delegate to _InvoiceCase. _PrivatePrescription builds on it and adds its own initialization
 * after calling this InitCase.
 */
using DevExpress.Xpo;
using NLog;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Common.Extensions;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "511")]
    public abstract class _Prescription : _InvoiceCase
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        #region Constructors

        public _Prescription(DevExpress.Xpo.Session session) : base(session) { }

        #endregion

        #region Initialization & Calculation

        /// <summary>
        /// Pass-through override; subclasses call it first, so base initialization precedes their
        /// own setup.
        /// </summary>
        public override void InitCase(DocumentType documentType)
        {
            base.InitCase(documentType);
        }

        /// <summary>
        /// Adds nothing to the base calculation; it is kept so that subclasses have a point at
        /// which to extend it.
        /// </summary>
        public override void Calculate(bool isCallback)
        {
            base.Calculate(isCallback);
        }

        #endregion
    }
}
