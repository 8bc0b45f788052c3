namespace Jallador.Rendering
{
    /// <summary>
    /// A renderer whose resources (textures, buffers) a resource manager uploads within budgets.
    /// </summary>
    public interface IManagedRenderer : IRenderer
    {
        /// <summary>
        /// The resource profile the cache is primed with.
        /// </summary>
        CacheElements DummyCacheElements { get; set; }

        /// <summary>
        /// Starts resource management: lifetime in frames, upload budgets per frame in bytes,
        /// frames to wait after an upload, and the memory pools of textures and buffers.
        /// </summary>
        void InitManagedRenderer(int minLifetime, long maxTexUploadPerFrame, long maxBufUploadPerFrame,
            int delayAfterTexUpload, int delayAfterBufUpload, ResourcePool texPool, ResourcePool bufPool);
    }
}
