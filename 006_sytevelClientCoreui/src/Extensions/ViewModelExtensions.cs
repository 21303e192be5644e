/*
 * Extension methods over a tree of view models linked through
 * ISupportParentViewModel.ParentViewModel and ISupportChildViewModel.ChildViewModels. A child
 * enters its parent's list through RegisterChildViewModelAtParentViewModel. Command execution,
 * can-execute checks, saving and can-save checks then recurse down the child lists, while
 * GetLayoutSettingsId walks up the parent chain. Commands are found by name through reflection,
 * except "Save" and "CanSave" with null args, which go to the unit-of-work interface. The
 * interface casts are direct, so a view model lacking ISupportChildViewModel or
 * ISupportParentViewModel makes them throw InvalidCastException.
 */
using DevExpress.Mvvm;
using DevExpress.Xpo;
using sytevel.Client.Core.ui.ViewModel.Interfaces;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Extensions;
using System;
using System.Linq;
using System.Reflection;

namespace sytevel.Client.Core.ui.Extensions
{
    /// <summary>
    /// Class for IUIViewModel extensions.
    /// </summary>
    public static class ViewModelExtensions
    {
        /// <summary>
        /// Only direct children are searched, in list order. The first match is returned, or null
        /// when none matches.
        /// </summary>
        public static TViewModel GetChildViewModel<TViewModel>(this IUIViewModel viewModel) where TViewModel : class, IUIViewModel
        {
            return ((ISupportChildViewModel)viewModel).ChildViewModels.Where(childVM => childVM.IsInstanceOf(typeof(TViewModel))).FirstOrDefault() as TViewModel;
        }
        /// <summary>
        /// Execute a Command.
        /// </summary>
        /// <param name="viewModel">The ViewModel.</param>
        /// <param name="commandName">The command name.</param>
        /// <param name="args">Arguments for a parameter based command.</param>
        public static void ExecuteCommand(this IUIViewModel viewModel, string commandName, object[] args)
        {
            // The name match ignores case. A parameterless Save goes to the unit-of-work Save and
            // returns here without visiting the children in this method.
            if (viewModel.IsInstanceOf(typeof(ISupportUnitOfWorkViewModel)) && commandName.Equals("Save", StringComparison.OrdinalIgnoreCase) && args == null)
            {
                (viewModel as ISupportUnitOfWorkViewModel).Save();
                return;
            }

            // GetMethod(string) finds only public methods and throws AmbiguousMatchException when
            // several overloads share the name. InvokeMember then picks the method matching args.
            if (viewModel.GetType().GetMethod(commandName) != null)
            {
                viewModel.GetType().InvokeMember(commandName, BindingFlags.InvokeMethod, null, viewModel, args);
            }

            // The parent runs first, then each child depth-first. For example, with children A and
            // B, the order is parent, A, A's children, then B. ToList snapshots the list, so a
            // command that adds or removes children does not disturb the loop.
            foreach (var childViewModel in ((ISupportChildViewModel)viewModel).ChildViewModels.ToList())
            {
                ExecuteCommand(childViewModel, commandName, args);
            }
        }
        /// <summary>
        /// Check if a command can be executed.
        /// </summary>
        /// <param name="viewModel">The ViewModel.</param>
        /// <param name="commandName">The command name.</param>
        /// <param name="args">Arguments for a parameter based command.</param>
        /// <returns>True if the command can be executed by the viewmodel or one of its children otherwise false.</returns>
        public static bool CanExecuteCommand(this IUIViewModel viewModel, string commandName, object[] args)
        {
            bool res = false;

            // A parameterless CanSave is answered by the unit-of-work check alone; the child loop
            // below is not used for it.
            if (viewModel.IsInstanceOf(typeof(ISupportUnitOfWorkViewModel)) && commandName.Equals("CanSave", StringComparison.OrdinalIgnoreCase) && args == null)
            {
                res = (viewModel as ISupportUnitOfWorkViewModel).CanSave();
            }
            else
            {
                if (viewModel.GetType().GetMethod(commandName) != null)
                {
                    // The found method must return bool. A void method yields null, and unboxing
                    // null to bool throws NullReferenceException.
                    res = (bool)viewModel.GetType().InvokeMember(commandName, BindingFlags.InvokeMethod, null, viewModel, args);
                }

                // Children are asked only when this view model said false, and the loop stops at
                // the first true. The result is a short-circuited OR over the subtree.
                if (!res)
                {
                    foreach (var childViewModel in ((ISupportChildViewModel)viewModel).ChildViewModels.ToList())
                    {
                        res = CanExecuteCommand(childViewModel, commandName, args);
                        if (res)
                        {
                            break;
                        }
                    }
                }
            }


            return res;
        }

        internal static void AddChildViewModel(this IUIViewModel viewModel, IUIViewModel childViewModel)
        {
            // The Contains check keeps each child in the list at most once.
            if (!((ISupportChildViewModel)viewModel).ChildViewModels.Contains(childViewModel))
            {
                ((ISupportChildViewModel)viewModel).ChildViewModels.Add(childViewModel);
            }
        }

        internal static void RemoveChildViewModel(this IUIViewModel viewModel, IUIViewModel childViewModel)
        {
            if (((ISupportChildViewModel)viewModel).ChildViewModels.Contains(childViewModel))
            {
                ((ISupportChildViewModel)viewModel).ChildViewModels.Remove(childViewModel);
            }
        }

        internal static void RegisterChildViewModelAtParentViewModel(this IUIViewModel viewModel)
        {
            // Nothing happens when the parent is null or is not an IUIViewModel.
            if (((ISupportParentViewModel)viewModel).ParentViewModel is IUIViewModel parentViewModel)
            {
                parentViewModel.AddChildViewModel(viewModel);
            }
        }

        internal static void UnRegisterChildViewModelAtParentViewModel(this IUIViewModel viewModel)
        {
            if (((ISupportParentViewModel)viewModel).ParentViewModel is IUIViewModel parentViewModel)
            {
                parentViewModel.RemoveChildViewModel(viewModel);
            }
        }

        internal static string GetLayoutSettingsId(this IUIViewModel viewModel)
        {
            var layoutSettingsId = string.Empty;

            if (viewModel.IsInstanceOf(typeof(IUIDocumentViewModel)))
            {
                layoutSettingsId = (viewModel as IUIDocumentViewModel).LayoutSettingsId;
            }

            // Only when the view model's own id is null or empty does the search move up. It stops
            // at the nearest document ancestor and takes that ancestor's id even if it is empty.
            // For example, a grid under a detail view under a document with id "X" yields "X".
            // With no document ancestor, the result stays the empty string.
            if (string.IsNullOrEmpty(layoutSettingsId))
            {
                var parentViewModel = ((ISupportParentViewModel)viewModel).ParentViewModel;
                while (parentViewModel is IUIViewModel)
                {
                    if (parentViewModel.IsInstanceOf(typeof(IUIDocumentViewModel)))
                    {
                        layoutSettingsId = (parentViewModel as IUIDocumentViewModel).LayoutSettingsId;
                        break;
                    }
                    else
                    {
                        parentViewModel = ((ISupportParentViewModel)parentViewModel).ParentViewModel as IUIViewModel;
                    }
                }
            }

            return layoutSettingsId;
        }

        /// <summary>
        /// Get a entity by an ViewModel.Parameter.
        /// </summary>
        /// <typeparam name="TEntity">Type of the entity.</typeparam>
        /// <param name="viewModel">The ViewModel.</param>
        /// <returns>A Entity.</returns>
        internal static TEntity GetEntityByParameter<TEntity>(this ISupportEntityViewModel viewModel) where TEntity : class, IEntity
        {
            TEntity entity = default;

            // A null Parameter yields null. The branches below test a string key, an entity, then
            // a Type.
            if (((ISupportParameter)viewModel).Parameter == null)
            {
                entity = default;
            }
            else if (((ISupportParameter)viewModel).Parameter.GetType() == typeof(string))
            {
                var value = ((ISupportParameter)viewModel).Parameter as string;
                // Strings that pass neither IsGuid nor IsUOID leave the result null.
                if (value.IsGuid() || value.IsUOID())
                {
                    entity = ((ISupportUnitOfWorkViewModel)viewModel).UnitOfWork.GetEntityByKey<TEntity>(value);
                }
            }
            else if (((ISupportParameter)viewModel).Parameter.IsInstanceOf(typeof(TEntity)))
            {
                var value = ((ISupportParameter)viewModel).Parameter as TEntity;
                // A passed entity is looked up again by its Identity, so the result comes from
                // this view model's own UnitOfWork.
                entity = ((ISupportUnitOfWorkViewModel)viewModel).UnitOfWork.GetEntityByKey<TEntity>(value.Identity);
            }
            else if (((ISupportParameter)viewModel).Parameter.GetType().FullName.Equals("System.RuntimeType"))
            {
                // A Type parameter has the runtime type System.RuntimeType. An instance is created
                // through a constructor taking the unit of work, and the as cast gives null when
                // it is not a TEntity.
                entity = Activator.CreateInstance(((ISupportParameter)viewModel).Parameter as Type, ((ISupportUnitOfWorkViewModel)viewModel).UnitOfWork) as TEntity;
            }

            return entity;
        }

        internal static bool CanSaveUnitOfWorkViewModel(this ISupportUnitOfWorkViewModel viewModel)
        {
            var res = false;

            if (viewModel.UnitOfWork != null)
            {
                // Saving is possible when the unit of work holds pending saves or deletes. The
                // exception is when the view model's own Entity is among the objects to save and
                // has errors. A single modified entity with errors therefore gives false, and the
                // children are then asked.
                if (viewModel.UnitOfWork.GetObjectsToSave().Count > 0 || viewModel.UnitOfWork.GetObjectsToDelete().Count > 0)
                {
                    if (viewModel.IsInstanceOf(typeof(ISupportEntityViewModel)) && (viewModel as ISupportEntityViewModel).Entity != null && viewModel.UnitOfWork.IsObjectToSave((viewModel as ISupportEntityViewModel).Entity) && (viewModel as ISupportEntityViewModel).Entity.HasErrors)
                    {
                        res = false;
                    }
                    else
                    {
                        res = true;
                    }
                }
            }

            if (!res)
            {
                foreach (var childVM in ((ISupportChildViewModel)viewModel).ChildViewModels.Where(cvm => cvm.IsInstanceOf(typeof(ISupportUnitOfWorkViewModel))).Cast<ISupportUnitOfWorkViewModel>().ToList())
                {
                    res = childVM.CanSave();
                    if (res)
                    {
                        break;
                    }
                }
            }

            return res;
        }

        internal static void SaveUnitOfWorkViewModel(this ISupportUnitOfWorkViewModel viewModel)
        {
            if (viewModel.UnitOfWork != null)
            {
                if (viewModel.UnitOfWork.GetObjectsToSave().Count > 0 || viewModel.UnitOfWork.GetObjectsToDelete().Count > 0)
                {
                    // No commit is started while the unit of work reports that it is already
                    // saving objects.
                    if (!viewModel.UnitOfWork.IsObjectsSaving)
                    {
                        // If any object to save carries InMemoryEntityAttribute, nothing in this
                        // unit of work is committed. Cast<IEntity> throws when an object to save
                        // is not an IEntity.
                        if (!viewModel.UnitOfWork.GetObjectsToSave().Cast<IEntity>().Any(e => e.GetType().GetCustomAttribute<Common.Core.Xpo.Attributes.InMemoryEntityAttribute>() != null))
                        {
                            viewModel.UnitOfWork.CommitChanges();
                        }
                    }
                }
            }

            // Children save whether or not this view model committed, and each child applies its
            // own checks in Save.
            foreach (var childVM in ((ISupportChildViewModel)viewModel).ChildViewModels.Where(cvm => cvm.IsInstanceOf(typeof(ISupportUnitOfWorkViewModel))).Cast<ISupportUnitOfWorkViewModel>().ToList())
            {
                childVM.Save();
            }
        }
    }
}
