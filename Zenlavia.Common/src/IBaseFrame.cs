using System.Collections.Generic;
using Zenlavia.Common;
using System.Windows.Forms;
using System.Drawing;

namespace Zenlavia.Common
{
    /// <summary>
    /// Determines whether a task will be grouped under
    /// Editing, CreateNew, Searching or Common category
    /// </summary>
    public enum TaskCategory
    {
        /// <summary>
        /// Determines that a task will be grouped as editing-related item
        /// </summary>
        Editing,
        /// <summary>
        /// Determines that a task will be grouped as createnew-related item
        /// </summary>
        CreateNew,
        /// <summary>
        /// Determines that a task will be grouped as Searching-related item
        /// </summary>
        Searching,
        /// <summary>
        /// Determines that a task will be grouped as common-related item
        /// </summary>
        Common
    };

    /// <summary>
    /// Interface defining structure of specialized plugin frame for initial application
    /// </summary>
    public interface IBaseFrame
    {
        /// <summary>
        /// Initializes plugin frame
        /// </summary>
        /// <param name="initParams">Initialization parameters</param>
        void Initialize(FrameInitializationParams initParams);

        /// <summary>
        /// Sets parent control for current plugin frame
        /// </summary>
        /// <param name="parent">Parent control</param>
        void SetParentControl(Control parent);

        /// <summary>
        /// Sets frame container to plugin frame
        /// </summary>
        /// <param name="container">A Zenlavia.Common.IBaseFrameContainer instance</param>
        void SetFrameContainer(IBaseFrameContainer container);

        /// <summary>
        /// Gets short description of plugin frame
        /// </summary>
        /// <returns>Short description of plugin</returns>
        string GetShortDescription();

        /// <summary>
        /// Gets long description of plugin frame
        /// </summary>
        /// <returns>Long description of plugin</returns>
        string GetLongDescription();

        /// <summary>
        /// Sets context menu to plugin frame
        /// </summary>
        /// <param name="contextMenu">Context menu strip</param>
        void SetContextMenu(ContextMenuStrip contextMenu);

        /// <summary>
        /// Sends message object to specialized frame
        /// </summary>
        /// <param name="messageObject">Message object</param>
        void SendMessage(object messageObject);

        /// <summary>
        /// Gets glyph bitmap of specialized frame
        /// </summary>
        /// <returns>Glyph</returns>
        Bitmap GetGlyph();

        /// <summary>
        /// Gets shortcut keys of specialized frame
        /// </summary>
        /// <returns>Shortcut keys</returns>
        Keys GetShorcutKeys();

        /// <summary>
        /// Gets a list of supported tasks
        /// </summary>
        /// <returns>TaskItem list</returns>
        List<TaskItem> GetTasks();

        /// <summary>
        /// Gets a list of supported reports
        /// </summary>
        /// <returns>TaskItem list</returns>
        List<TaskItem> GetReports();    

    }
}
