/*
 * Lets the user enter or clear a group name, with a list of existing groups shown alongside. Save
 * first asks for confirmation through ConfirmMessage and passes Group to CloseCallback only when
 * the user agrees; an empty Group is worded as clearing the group. Close passes null, so the
 * caller can tell a cancel (null) from a clear ("").
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;


namespace NORVOTRO.ViewModel.PickList
{
    internal class GroupEditViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        #region Public Members

        /// <summary>
        /// Gets or sets the close callback.
        /// </summary>
        /// <value>The close callback.</value>
        public Action<string> CloseCallback { get; set; }

        /// <summary>
        /// Gets or sets the group.
        /// </summary>
        /// <value>The group.</value>
        public string Group { get; set; }

        /// <summary>
        /// Gets or sets the groups.
        /// </summary>
        /// <value>The groups.</value>
        public List<string> Groups { get { _groups.Sort(); return _groups; } set { _groups = value; } }

        #endregion Public Members


        #region Data Members
        /// <summary>
        /// Groups must be set before it is read. Its getter sorts this list in place on every read,
        /// which reorders the list object the caller handed over.
        /// </summary>
        List<string> _groups;
        #endregion
        //---------------------------------------------------------------------
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public GroupEditViewModel()
        {
            // Starting empty means that saving without typing anything asks to clear the group.
            Group = "";
        }

        #endregion Constructors

        //---------------------------------------------------------------------
        #region Commands
        public bool IsClosing { get; private set; }
        public ICommand CloseCommand
        {
            get
            {
                return GetCommand(
                    "CloseCommand", _ =>
                        {
                            // Only cancel sets the flag; a confirmed save leaves it false.
                            IsClosing = true;
                            if (CloseCallback != null)
                            {
                                CloseCallback(null);
                            }
                        },
                    canExecute: _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return GetCommand(
                    "SaveCommand", _ =>
                        {
                            // With no callback assigned, save does nothing, not even the
                            // confirmation prompt.
                            if (CloseCallback != null)
                            {
                                string message;
                                // For example, Group "A" gives the title "Set Group", the
                                // description "Group: A" and the question "...save the Group?".
                                // The comment returned in message is not used.
                                if (ConfirmMessage(
                                    title: Group == "" ? "Clear Group" : "Set Group",
                                    desc: Group == "" ? "Clear Group" : "Group: " + Group,
                                    message: "Are you sure you want to " + (Group == "" ? "clear" : "save") + " the Group?",
                                    retComment: out message))
                                {
                                    // Reached only when the user confirms. A declined prompt
                                    // leaves the dialog open with Group unchanged.
                                    CloseCallback(Group);
                                }
                            }
                        },
                    canExecute: _ => true);
            }
        }
        #endregion // Commands

        
    }
}
