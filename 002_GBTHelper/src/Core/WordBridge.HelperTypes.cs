/*
 * Restores Word's background pagination and screen updating after a batch write, each only if its
 * earlier value was saved, then disposes the scope's gate. Two small holder classes are kept
 * alongside: one pairs a Word document with a content-control exit handler, and one caches
 * name-sync state.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// Word Interop 单次跨进程调用开销高（组件对象模型 RPC）。
    /// 批量写入期间可暂停屏幕刷新与后台重排版，结束时恢复原值并释放专属 Gate。
    /// </summary>
    internal static partial class WordBridge
    {
        private sealed partial class BatchWriteScopeImpl : IDisposable
        {
            public void Dispose()
            {
                if (_app != null)
                {
                    // Each restore has its own try block, so a failure to restore pagination is
                    // only logged and screen updating is still restored.
                    try
                    {
                        if (_paginationSaved)
                        {
                            _app.Options.Pagination = _pagination;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Diag.Log("静默忽略 [BatchWriteScope 恢复后台重排版失败]：" + ex.Message);
                    }
                    try
                    {
                        if (_screenSaved)
                        {
                            _app.ScreenUpdating = _screen;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Diag.Log("静默忽略 [BatchWriteScope 恢复屏幕刷新失败]：" + ex.Message);
                    }
                }
                // The gate is disposed even when _app is null or a restore failed, and only after
                // both settings are handled.
                if (_gate != null)
                {
                    _gate.Dispose();
                }
            }
        }

        private sealed class DateEventHost
        {
            public Microsoft.Office.Interop.Word.Document Document;
            public Microsoft.Office.Interop.Word.DocumentEvents2_ContentControlOnExitEventHandler Exit;
            public bool WasInCoverInput;
        }

        internal sealed class NameSyncCache
        {
            public bool Synced;
            public string LastCoverName;
            /// <summary>
            /// Both paragraph positions start at -1 rather than 0.
            /// </summary>
            public int CoverPara = -1;
            public int BodyPara = -1;
        }
    }
}
