using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NationalInstruments.Cvi.VS2008
{
    /// <summary>
    /// Writes the UIR callback table, the C file through which an executable built outside CVI
    /// finds the callbacks of its .uir files.
    /// </summary>
    internal sealed class CviUiResource
    {
        private const string CallbackTableFile = "UIRCallbackTable.c";

        // The layout of the table follows the one CVI's external compiler support generates.
        private const string TableHeader = "#pragma pack(4)\r\n" +
            "typedef struct {char *name; void *address; unsigned long isFunction:1; unsigned long reserved:31;} ExeSymbol;\r\n\r\n";
        private const string DeclarationFormat = "{0}\r\n";
        private const string SymbolCountFormat = "\r\nint __UICallbackSymbolCount = {0};\r\n";
        private const string SymbolsStartFormat = "ExeSymbol __UICallbackSymbols [{0}] =\r\n{{\r\n";
        private const string SymbolFormat = "    {{\"_{0}\", (void*){0}, 1, 0}}";
        private const string SymbolSeparator = ",\r\n";
        private const string SymbolsEnd = "\r\n};\r\n";
        private const string EmptySymbols = "ExeSymbol __UICallbackSymbols [1];\r\n";

        // Panel and menu bar resource IDs count from 1, their controls, menus and items from 2.
        private const int FirstResourceId = 1;
        private const int FirstItemId = 2;

        private CviUiResource()
        {
        }

        /// <summary>
        /// Writes directory + UIRCallbackTable.c, replacing an older one, with every callback of
        /// the .uir files, each name once.
        /// </summary>
        public static void WriteCallbackTable(List<string> uirFiles, string directory)
        {
            // The callbacks are not in this process, so the panels must load without them.
            CviRuntime.SetAllowMissingCallbacks(true);
            CviRuntime.SetReportLoadFailure(false);

            List<CviUiCallback> callbacks = new List<CviUiCallback>();
            foreach (string uirFile in uirFiles)
            {
                for (int panelId = FirstResourceId; ; panelId++)
                {
                    int panel = CviRuntime.LoadPanel(0, uirFile, panelId);
                    if (panel < 0)
                    {
                        break;
                    }
                    AddPanelCallbacks(panel, callbacks);
                    CviRuntime.DiscardPanel(panel);
                }

                for (int menuBarId = FirstResourceId; ; menuBarId++)
                {
                    int menuBar = CviRuntime.LoadMenuBar(0, uirFile, menuBarId);
                    if (menuBar < 0)
                    {
                        break;
                    }
                    int length;
                    for (int itemId = FirstItemId; CviRuntime.GetMenuBarCallbackLength(menuBar, itemId, out length); itemId++)
                    {
                        string name;
                        if (CviRuntime.GetMenuBarCallbackName(menuBar, itemId, out name, length))
                        {
                            AddCallback(callbacks, name, CviUiCallback.CallbackTypes.MenuBar);
                        }
                    }
                    CviRuntime.DiscardMenuBar(menuBar);
                }
            }

            StringBuilder table = new StringBuilder(TableHeader);
            foreach (CviUiCallback callback in callbacks)
            {
                table.AppendFormat(DeclarationFormat, callback.Declaration);
            }
            table.AppendFormat(SymbolCountFormat, callbacks.Count);
            if (callbacks.Count == 0)
            {
                table.Append(EmptySymbols);
            }
            else
            {
                table.AppendFormat(SymbolsStartFormat, callbacks.Count);
                for (int i = 0; i < callbacks.Count; i++)
                {
                    if (i > 0)
                    {
                        table.Append(SymbolSeparator);
                    }
                    table.AppendFormat(SymbolFormat, callbacks[i].Name);
                }
                table.Append(SymbolsEnd);
            }

            File.WriteAllText(StringUtil.EnsureTrailingBackslash(directory) + CallbackTableFile, table.ToString());
        }

        /// <summary>
        /// Adds the panel's own callback, then those of its controls and of the pages of its tab
        /// controls, each page read like a panel.
        /// </summary>
        private static void AddPanelCallbacks(int panel, List<CviUiCallback> callbacks)
        {
            string name;
            if (CviRuntime.GetPanelCallbackName(panel, out name))
            {
                AddCallback(callbacks, name, CviUiCallback.CallbackTypes.Panel);
            }

            int length;
            for (int controlId = FirstItemId; CviRuntime.GetCtrlCallbackLength(panel, controlId, out length); controlId++)
            {
                if (CviRuntime.GetCtrlCallbackName(panel, controlId, out name, length))
                {
                    AddCallback(callbacks, name, CviUiCallback.CallbackTypes.Control);
                }

                int tabPanel;
                for (int tabIndex = 0; CviRuntime.GetTabPanel(panel, controlId, tabIndex, out tabPanel); tabIndex++)
                {
                    AddPanelCallbacks(tabPanel, callbacks);
                }
            }
        }

        private static void AddCallback(List<CviUiCallback> callbacks, string name, CviUiCallback.CallbackTypes callbackType)
        {
            foreach (CviUiCallback callback in callbacks)
            {
                if (callback.Name == name)
                {
                    return;
                }
            }
            callbacks.Add(new CviUiCallback(name, callbackType));
        }
    }
}
