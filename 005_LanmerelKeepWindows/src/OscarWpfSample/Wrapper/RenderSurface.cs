/*
 * Wraps a native render surface drawn into the window of a ControlHost, created at a size of 0 by
 * 0. Panes are created on it from its handle, ResizeRenderPane sets the surface size, and Render
 * draws it.
 */
using System;
using OscarWpfSample.Model;
using System.Windows;

namespace OscarWpfSample.Wrapper
{
    public class RenderSurface : DisposableBase
    {
        private readonly uint renderSurfaceHandle;

        internal RenderSurface(uint oscarContextHandle, ControlHost controlHost)
        {
            int result = ApiWrapper.oscarCreateRenderSurface(oscarContextHandle, controlHost.Handle, 0, 0, ref renderSurfaceHandle);
            if (result != 0)
                throw new ApiException(result, "ApiWrapper.oscarCreateRenderSurface Failed");
        }

        public RenderPane CreateRenderPane()
        {
            return new RenderPane(renderSurfaceHandle);
        }

        protected override void OnDisposeManagedResources()
        {
            // Disposing throws ApiException when the native destroy fails.
            int result = ApiWrapper.oscarDestroyRenderSurface(renderSurfaceHandle);
            if (result != 0)
                throw new ApiException(result, "ApiWrapper.oscarDestroyRenderSurface Failed");            
        }

        public void Render()
        {
            // Exceptions from drawing are caught and dropped, so Render never throws.
            try
            {
                ApiWrapper.oscarDrawRenderSurface(renderSurfaceHandle);
            }
            catch (Exception)
            {
            }
        }

        public void ResizeRenderPane(int width, int height)
        {
            // Resizes the surface itself through its own handle.
            ApiWrapper.oscarResizeRenderSurface(renderSurfaceHandle, width, height);
        }
    }
}
