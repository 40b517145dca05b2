// Stand-in for the file dialog asset (SimpleFileBrowser.FileBrowser): one dialog is open at a
// time and keeps its callbacks until the host answers it with the path a person would have
// picked (Submit) or cancels it (Cancel).
using System;

namespace SimpleFileBrowser
{
    /// <summary>
    /// Keeps one dialog request in static state. Submit and Cancel clear it before invoking the
    /// saved callback, so that callback can open another dialog.
    /// </summary>
    public static class FileBrowser
    {
        public delegate void OnSuccess(string path);

        public delegate void OnCancel();

        private static OnSuccess pendingSuccess;
        private static OnCancel pendingCancel;

        public static bool IsOpen { get; private set; }
        public static bool FolderMode { get; private set; }
        public static string Title { get; private set; }
        public static string InitialPath { get; private set; }
        public static string[] Filters { get; private set; } = new string[0];
        public static string DefaultFilter { get; private set; }

        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, bool folderMode = false, string initialPath = null, string title = "Load", string loadButtonText = "Select")
        {
            return Show(onSuccess, onCancel, folderMode, initialPath, title);
        }

        public static bool ShowSaveDialog(OnSuccess onSuccess, OnCancel onCancel, bool folderMode = false, string initialPath = null, string title = "Save", string saveButtonText = "Save")
        {
            return Show(onSuccess, onCancel, folderMode, initialPath, title);
        }

        private static bool Show(OnSuccess onSuccess, OnCancel onCancel, bool folderMode, string initialPath, string title)
        {
            if (IsOpen)
            {
                return false;
            }
            IsOpen = true;
            pendingSuccess = onSuccess;
            pendingCancel = onCancel;
            FolderMode = folderMode;
            InitialPath = initialPath;
            Title = title;
            return true;
        }

        /// <summary>
        /// showAllFilesFilter is ignored here, while SimpleFileBrowser adds an all-files filter
        /// when it is true.
        /// </summary>
        public static void SetFilters(bool showAllFilesFilter, params string[] filters)
        {
            Filters = filters ?? new string[0];
        }

        public static void SetDefaultFilter(string defaultFilter)
        {
            DefaultFilter = defaultFilter;
        }

        /// <summary>The open dialog is answered with a path; it closes before its callback runs.</summary>
        public static void Submit(string path)
        {
            OnSuccess call = pendingSuccess;
            Close();
            call?.Invoke(path);
        }

        public static void Cancel()
        {
            OnCancel call = pendingCancel;
            Close();
            call?.Invoke();
        }

        private static void Close()
        {
            IsOpen = false;
            pendingSuccess = null;
            pendingCancel = null;
        }
    }
}
