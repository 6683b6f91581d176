using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Zenlavia.Common
{
    /// <summary>
    /// Represents a task that could be presented from application
    /// </summary>
    public class TaskItem
    {
        /// <summary>
        /// Only the titles and the handler are fixed after construction; enabled, shortcut keys,
        /// glyph and category can all be changed through properties.
        /// </summary>
        private string shortTitle;
        private string longTitle;
        private EventHandler eventHandler;
        private Keys shortcutKeys;
        private List<TaskItem> subTasks;
        private bool enabled;
        private Bitmap glyph;
        private TaskCategory category;

        /// <summary>
        /// Creates new instance of the TaskItem class
        /// </summary>
        /// <param name="shortTitle">Short title</param>
        /// <param name="longTitle">Descriptive (long) title</param>
        /// <param name="eventHandler">Event handler that will be fired when
        /// task is selected by user</param>
        public TaskItem(string shortTitle, string longTitle, EventHandler eventHandler)
        {
            // Every other constructor chains back to this one, so a new task always starts
            // enabled, in the Common category, with an empty non-null SubTasks list, until a later
            // overload overrides one of these.
            category = TaskCategory.Common;
            enabled = true;
            subTasks = new List<TaskItem>();
            this.shortTitle = shortTitle;
            this.longTitle = longTitle;
            this.eventHandler = eventHandler;
        }

        /// <summary>
        /// Creates new instance of the TaskItem class
        /// </summary>
        /// <param name="shortTitle">Short title</param>
        /// <param name="longTitle">Descriptive (long) title</param>
        /// <param name="eventHandler">Event handler that will be fired when
        /// task is selected by user</param>
        /// <param name="shotcutKeys">System.Windows.Forms.Keys enum member that corresponds
        /// to task's shortcut key(s)</param>
        public TaskItem(string shortTitle, string longTitle, EventHandler eventHandler,
            Keys shotcutKeys)
            : this(shortTitle, longTitle, eventHandler)
        {
            // When this overload is not used, shortcutKeys keeps its default of Keys.None.
            this.shortcutKeys = shotcutKeys;
        }

        /// <summary>
        /// Creates new instance of the TaskItem class
        /// </summary>
        /// <param name="shortTitle">Short title</param>
        /// <param name="longTitle">Descriptive (long) title</param>
        /// <param name="eventHandler">Event handler that will be fired when
        /// task is selected by user</param>
        /// <param name="shotcutKeys">System.Windows.Forms.Keys enum member that corresponds
        /// to task's shortcut key(s)</param>
        /// <param name="category">Zenlavia.Common.TaskCategory enum member that specifies current task's category</param>
        public TaskItem(string shortTitle, string longTitle, EventHandler eventHandler,
            Keys shotcutKeys, TaskCategory category)
            : this(shortTitle, longTitle, eventHandler)
        {
            // This overload chains to the three-argument constructor, not the four-argument one,
            // so it has to store the shortcut keys itself.
            this.category = category;
            this.shortcutKeys = shotcutKeys;
        }

        /// <summary>
        /// Creates new instance of the TaskItem class
        /// </summary>
        /// <param name="shortTitle">Short title</param>
        /// <param name="longTitle">Descriptive (long) title</param>
        /// <param name="eventHandler">Event handler that will be fired when
        /// task is selected by user</param>
        /// <param name="shotcutKeys">System.Windows.Forms.Keys enum member that corresponds
        /// to task's shortcut key(s)</param>
        /// <param name="glyph">Bitmap that represents task's glyph</param>
        public TaskItem(string shortTitle, string longTitle, EventHandler eventHandler,
            Keys shotcutKeys, Bitmap glyph) : this(shortTitle, longTitle, eventHandler, shotcutKeys)
        {
            // The glyph stays null unless one of the Bitmap overloads or the Glyph setter provides
            // one.
            this.glyph = glyph;
        }

        /// <summary>
        /// Creates new instance of the TaskItem class
        /// </summary>
        /// <param name="shortTitle">Short title</param>
        /// <param name="longTitle">Descriptive (long) title</param>
        /// <param name="eventHandler">Event handler that will be fired when
        /// task is selected by user</param>
        /// <param name="shotcutKeys">System.Windows.Forms.Keys enum member that corresponds
        /// to task's shortcut key(s)</param>
        /// <param name="glyph">Bitmap that represents task's glyph</param>
        /// <param name="category">Zenlavia.Common.TaskCategory enum member that specifies current task's category</param>
        public TaskItem(string shortTitle, string longTitle, EventHandler eventHandler,
            Keys shotcutKeys, Bitmap glyph, TaskCategory category) : this(shortTitle, longTitle, eventHandler,
                shotcutKeys, glyph)
        {
            // This runs after the chained constructors, so it replaces the Common default with the
            // requested category.
            this.category = category;
        }

        /// <summary>
        /// Creates new instance of the TaskItem class
        /// </summary>
        /// <param name="shortTitle">Short title</param>
        /// <param name="longTitle">Descriptive (long) title</param>
        /// <param name="eventHandler">Event handler that will be fired when
        /// task is selected by user</param>
        /// <param name="shotcutKeys">System.Windows.Forms.Keys enum member that corresponds
        /// to task's shortcut key(s)</param>
        /// <param name="enabled">Boolean value that determines whether a task is enabled</param>
        public TaskItem(string shortTitle, string longTitle, EventHandler eventHandler,
            Keys shotcutKeys, bool enabled) : this(shortTitle, longTitle, eventHandler, shotcutKeys)
        {
            // This replaces the enabled default of true that the three-argument constructor sets.
            this.enabled = enabled;
        }

        /// <summary>
        /// Executes associated EventHandler event
        /// </summary>
        public void ExecuteHandler()
        {
            // A task built with a null handler does nothing when executed. The sender passed to
            // the handler is always this TaskItem, with EventArgs.Empty.
            if (eventHandler != null)
                eventHandler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets a List of Zenlavia.Common.TaskItem objects that represent
        /// subitems that belong to current task item
        /// </summary>
        public List<TaskItem> SubTasks
        {
            // This returns the live list rather than a copy, so callers add subtasks by modifying
            // it directly. It is never null, because the constructor creates it and there is no
            // setter.
            get { return subTasks; }
        }

        /// <summary>
        /// Gets or sets a specified value of Zenlavia.Common.TaskCategory enum
        /// that represents current task's category
        /// </summary>
        public TaskCategory Category
        {
            set { this.category = value; }
            get { return this.category; }
        }

        #region Properties

        /// <summary>
        /// Gets or sets boolean value that determines whether a task is enabled
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set { this.enabled = value; }
        }

        /// <summary>
        /// Gets or sets specified value of System.Windows.Forms.Keys enum 
        /// that is associated with current task item
        /// </summary>
        public Keys ShortcutKeys
        {
            set { this.shortcutKeys = value; }
            get { return this.shortcutKeys; }
        }

        /// <summary>
        /// Gets or sets Bitmap that represents current task item's glyph
        /// </summary>
        public Bitmap Glyph
        {
            set { this.glyph = value; }
            get { return this.glyph; }
        }
        #endregion

        /// <summary>
        /// Returns a String that represents the current Object.
        /// </summary>
        public override string ToString()
        {
            // The short title is the text shown when the task is displayed as a string. It is null
            // if the task was constructed with a null short title.
            return this.shortTitle;
        }
    }
}
