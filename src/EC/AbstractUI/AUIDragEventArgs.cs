using RENRALIO.EC.AbstractUI;
using System.Windows.Forms;

namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// Arguments for RENRALIO-EC Control drag 'n' drop action
    /// </summary>
    public class AUIDragEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AUIDragEventArgs"/> class.
        /// </summary>
        /// <param name="targetObject">
        /// In the <see cref="IAUIDisplayView"/> this corresponds with the Command Target of the AUIDisplayItem
        /// Command Targets are these returned in the <see cref="IAUIDisplayView.GetTargetResult"/> method.
        /// In <see cref="IAUITreeDisplayView"/> this value is <see cref="AUITreeDisplayItem"/> which represents the Tree node
        /// </param>
        /// <param name="targetItem">
        /// In <see cref="IAUIDisplayView"/> types, is the <see cref="AUIDisplayItem"/> which invoked the
        /// DragOver/Drop operation 
        /// </param>
        /// <param name="dataObject">
        /// The Drag drop information. In <see cref="RENRALIO.ECSystem.Extensibility.ECDragAndDropDataConstants"/>
        /// contains strings that can be used to retrieve native types in the data object.
        /// </param>
        /// <param name="position">The <see cref="DragDropPosition"/> at which the operation is taking place</param>
        public AUIDragEventArgs(object targetObject, AUIDisplayItem targetItem, IDataObject dataObject, DragDropPosition position)
        {
            // The target and position are fixed once constructed. Data, Handled and Effect stay
            // writable, so handlers can report results back.
            TargetObject = targetObject;
            TargetItem = targetItem;
            this.Data = dataObject;
            this.Position = position;
        }

        /// <summary>
        /// Gets the target object.
        /// </summary>
        public object TargetObject { get; private set; }

        /// <summary>
        /// Gets the target item.
        /// </summary>
        public AUIDisplayItem TargetItem { get; private set; }

        /// <summary>
        /// Gets the data object that is being dragged.
        /// </summary>
        public IDataObject Data { get; set; }

        /// <summary>
        /// Gets or sets the handled.
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// Gets the position.
        /// </summary>
        public DragDropPosition Position { get; private set; }

        /// <summary>
        /// Gets or sets the effect.
        /// </summary>
        public DragDropEffect Effect { get; set; }
    }
}
