/*
 * Collects the string constants shared by the browser code: special URLs, URL protocol prefixes,
 * the Windows 7 runtime version, and JavaScript snippets that run in the page. The snippets either
 * return a value to the script caller or send results back through
 * window.chrome.webview.postMessage, which the host receives as web messages. UITaskFactory lazily
 * builds one TaskFactory bound to the synchronization context of the thread that first reads it
 * successfully. It caches that factory for all later callers.
 */
using System.Threading.Tasks;

namespace quameVik.CoreCefSharp
{
    internal static class EdgeView
    {
        /// <summary>
        /// Stays null until a read of UITaskFactory happens on a thread that has a synchronization
        /// context.
        /// </summary>
        private static TaskFactory _uiTaskFactory;

        internal const string __ABOUT_BLANK__ = "about:blank";

        internal const string __JS_VOID__ = "javascript:void(0);";

        internal const string __AIRDROID_PROTOCOL__ = "airdroid://";

        internal const string __WEIXIN_PROTOCOL__ = "weixin://";

        internal const string __WELMERO_PROTOCOL__ = "welmero://";

        /// <summary>
        /// Sends the current document URL to the host as a plain string web message, rather than
        /// returning it as a script result.
        /// </summary>
        internal const string __DOCUMENT_URL_SCRIPT__ = "window.chrome.webview.postMessage(window.document.URL);";

        internal const string __FILE_PROTOCOL__ = "file:///";

        /// <summary>
        /// Takes the largest of the body and root element scroll, offset and client sizes, so the
        /// result covers the full content even when one element reports a smaller box. For example,
        /// a body scrollHeight of 1200 and an html clientHeight of 800 give a height of 1200. The
        /// result is a {width, height} object.
        /// </summary>
        internal const string __HTML_BODY_DIM_SCRIPT__ =
            "(function() {\r\n" +
            "                    var body = document.body;\r\n" +
            "                    var html = document.documentElement;\r\n" +
            "                    var width = Math.max(body.scrollWidth, body.offsetWidth, html.clientWidth, html.scrollWidth, html.offsetWidth);\r\n" +
            "                    var height = Math.max(body.scrollHeight, body.offsetHeight, html.clientHeight, html.scrollHeight, html.offsetHeight);\r\n" +
            "                    return { width: width, height: height };\r\n" +
            "                })();";

        /// <summary>
        /// Unlike the body-dimension script, this reports only the root element scroll size, so it
        /// can return smaller values on pages whose body overflows differently.
        /// </summary>
        internal const string __DOCUMENT_SCROLL_SCRIPT__ =
            "(function() {\r\n" +
            "                        return {\r\n" +
            "                            width: document.documentElement.scrollWidth,\r\n" +
            "                            height: document.documentElement.scrollHeight\r\n" +
            "                        };\r\n" +
            "                    })();";

        /// <summary>
        /// Measures only the first section element on the page. It returns null when there is none,
        /// so callers must handle a null result as well as the {width, height} object.
        /// </summary>
        internal const string __SECTION_SCRIPT__ =
            "(function() {\r\n" +
            "                    var section = document.querySelector('section');\r\n" +
            "                    if (section) {\r\n" +
            "                        var rect = section.getBoundingClientRect();\r\n" +
            "                        return { width: rect.width, height: rect.height };\r\n" +
            "                    }\r\n" +
            "                    return null;\r\n" +
            "                })();";

        /// <summary>
        /// Returns the entire serialized markup of the page, including the html element itself.
        /// </summary>
        internal const string __HTML_CONTENT_SCRIPT__ =
            "(function() {\r\n" +
            "                        return document.documentElement.outerHTML;\r\n" +
            "                    })();";

        /// <summary>
        /// Besides naming the runtime version, this value appears in the default
        /// BrowserExecutableFolder path and in the synthetic Windows 7 version string.
        /// </summary>
        internal const string __WIN7_EDGEWEBVIEW_VERSION__ = "109.0.1518.140";

        /// <summary>
        /// Cancels the default action of every mousedown in the document, such as text selection
        /// and focus changes, and posts a MouseDown message carrying viewport-relative coordinates.
        /// </summary>
        internal const string MouseScript =
            "(function() {\r\n" +
            "                document.addEventListener('mousedown', event => {              \r\n" +
            "                    event.preventDefault();\r\n" +
            "                    window.chrome.webview.postMessage({\r\n" +
            "                        type: 'MouseDown',\r\n" +
            "                        x: event.clientX,\r\n" +
            "                        y: event.clientY\r\n" +
            "                    }, {passive: true});                    \r\n" +
            "                })})();";

        /// <summary>
        /// Cancelling dragenter and dragover is what allows the document to receive drop at all. On
        /// drop, only file names are posted, without paths or contents, together with viewport
        /// coordinates. Each listener posts a typed message so the host can tell the three events
        /// apart.
        /// </summary>
        internal const string DragScript =
            "(function() {\r\n" +
            "                document.addEventListener('dragenter', event => {\r\n" +
            "                    event.preventDefault();\r\n" +
            "                     window.chrome.webview.postMessage({\r\n" +
            "                        type: 'DragEnter',\r\n" +
            "                        x: event.clientX,\r\n" +
            "                        y: event.clientY\r\n" +
            "                    });\r\n" +
            "                });\r\n" +
            "\r\n" +
            "                document.addEventListener('dragover', event => {\r\n" +
            "                    event.preventDefault();\r\n" +
            "                    window.chrome.webview.postMessage({\r\n" +
            "                        type: 'DragOver',\r\n" +
            "                        x: event.clientX,\r\n" +
            "                        y: event.clientY\r\n" +
            "                    });\r\n" +
            "                });\r\n" +
            "\r\n" +
            "                document.addEventListener('drop', async event => {\r\n" +
            "                    event.preventDefault();\r\n" +
            "                    var files = event.dataTransfer.files;  \r\n" +
            "                    var fileList = [];\r\n" +
            "                    for (var i = 0; i < files.length; i++) {\r\n" +
            "                        fileList.push(files[i].name);\r\n" +
            "                    }\r\n" +
            "                    window.chrome.webview.postMessage({\r\n" +
            "                        type: 'DragDrop',\r\n" +
            "                        x: event.clientX,\r\n" +
            "                        y: event.clientY,\r\n" +
            "                        FileList: fileList\r\n" +
            "                    });\r\n" +
            "                })})();";

        /// <summary>
        /// Task factory bound to the UI synchronization context
        /// </summary>
        internal static TaskFactory UITaskFactory
        {
            // The first successful read must happen on the UI thread.
            // FromCurrentSynchronizationContext throws when the calling thread has no
            // synchronization context.
            get
            {
                if (_uiTaskFactory == null)
                {
                    // On failure the field stays null, so this read returns null and the next read
                    // tries again.
                    try
                    {
                        _uiTaskFactory = new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    catch
                    {
                    }
                }
                return _uiTaskFactory;
            }
        }
    }
}
