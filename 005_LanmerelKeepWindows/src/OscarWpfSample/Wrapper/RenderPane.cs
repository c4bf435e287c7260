/*
 * Wraps a native render pane on a render surface. The pane starts with an all-zero rectangle and
 * is placed with MoveRenderPane. That rectangle is kept so PaneRect can report it as a WPF Rect. A
 * video stream is shown by attaching it to the pane handle.
 */
using OscarWpfSample.Model;
using System.Runtime.InteropServices;
using System.Windows;

namespace OscarWpfSample.Wrapper
{
    public class RenderPane : DisposableBase
    {
        private readonly uint renderPaneHandle;
        private GCHandle paneGcHandle;
        private ApiDefs.RECT paneRect;

        internal RenderPane(uint renderSurfaceHandle)
        {
            // The pane is created with every edge at 0, and its real position comes from
            // MoveRenderPane.
            ApiDefs.RECT rect = new ApiDefs.RECT();
            rect.left = 0;
            rect.bottom = 0;
            rect.right = 0;
            rect.top = 0;
            int result = ApiWrapper.oscarCreateRenderPane(renderSurfaceHandle, ref rect, ref renderPaneHandle);
            if (result != 0)
                throw new ApiException(result, "ApiWrapper.oscarCreateRenderPane Failed");

            paneGcHandle = GCHandle.Alloc(renderPaneHandle);
        }

        protected override void OnDisposeManagedResources()
        {
            ApiWrapper.oscarDestroyRenderPane(renderPaneHandle);
            paneGcHandle.Free();
        }

        public void MoveRenderPane(ApiDefs.RECT paneRect)
        {
            int result = ApiWrapper.oscarMoveRenderPane(renderPaneHandle, ref paneRect);
            if (result != 0)
            {
                throw new ApiException(result, "ApiWrapper.oscarMoveRenderPane Failed");
            }
            // Stored only after the native move succeeds, so PaneRect reflects the last accepted
            // position.
            this.paneRect = paneRect;
        }

        public Rect PaneRect
        {
            get
            {
                // Edges become a position and a size: left 10, top 20, right 110 and bottom 80
                // give a 100 by 60 rect at (10, 20).
                return new Rect(paneRect.left, paneRect.top, paneRect.right - paneRect.left, paneRect.bottom - paneRect.top);
            }
        }

        public void AttachStream(VideoStream videoStream)
        {
            videoStream.AttachStream(renderPaneHandle);
            
        }

        public void DetachPane()
        {
            int result = ApiWrapper.oscarDetachPane(renderPaneHandle);
            if (result != 0)
            {
                throw new ApiException(result, "ApiWrapper.oscarDetachPane Failed");
            }
        }
    }
}
