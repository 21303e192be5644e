/*
 * View model for a message box that asks for a register number. DevExpress ViewModelSource builds
 * it so that its virtual properties raise change notifications. Under the POCO convention, CanOK
 * decides whether the OK command can run. OK packs the entered RegisterNo into an
 * ExtendedMessageBoxResult, and Cancel stores a Cancel result with no data.
 */
using sytevel.Client.Core.ui.MessageBox;
using sytevel.Client.Core.ui.MessageBox.ViewModel;

using System.Collections.Generic;
using System.Windows;

using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;

using sytevel.Common.Extensions;

using System;

namespace sytevel.Core.ui.CloudService.ViewModel
{
    [POCOViewModel]
    public class EnterRegisterMessageBoxViewModel : UIMessageBoxViewModel, IExtendedMessageBoxViewModel
    {
        #region Factory-Methode
        public static EnterRegisterMessageBoxViewModel Create()
        {
            // Creating the object through ViewModelSource instead of calling the constructor
            // directly yields the generated subclass that adds property-change notification.
            return ViewModelSource.Create(() => new EnterRegisterMessageBoxViewModel());
        }
        #endregion

        #region Konstruktoren
        public EnterRegisterMessageBoxViewModel()
            : base()
        {
        }
        #endregion

        #region zusaetzliche Properties an MessageBox
        public virtual ExtendedMessageBoxResult ExtendedMessageBoxResult { get; protected set; }
        #endregion

        #region öffentliche Properties

        public virtual String RegisterNo { get; set; }

        #endregion

        #region überschriebene Aktions-Methoden der Basis-ViewModel
        public override void OK()
        {
            List<object> customData = new List<object>();
            customData.Add(RegisterNo);
            // The result is set before base.OK runs, so it is already filled in when the base
            // action executes. RegisterNo is the only entry in the data list.
            ExtendedMessageBoxResult = new ExtendedMessageBoxResult(MessageBoxResult.OK, customData);
            base.OK();
        }

        public bool CanOK()
        {
            // "01234" is accepted, "12345" fails the leading-zero test and "0123" fails the length
            // test. Digits are not checked beyond the first character.
            if (!string.IsNullOrEmpty(RegisterNo) && RegisterNo.Length == 5 && RegisterNo.Left(1) == "0")
            {
                return true;
            }

            return false;
        }

        public override void Cancel()
        {
            // Cancel carries null instead of a data list, so callers must check the result before
            // reading the data.
            ExtendedMessageBoxResult = new ExtendedMessageBoxResult(MessageBoxResult.Cancel, null);
            base.Cancel();
        }
        #endregion
    }
}
