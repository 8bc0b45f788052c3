using System;
using System.Runtime.CompilerServices;

namespace Jallador.SceneGraph
{
    using Jallador.Algodat;
    using Jallador.Runtime;
    using System.Threading;

    public static class ISgExtensions
    {
        /// <summary>
        /// Saves this scene graph to a file.
        /// </summary>
        /// <param name="data">This instance.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="priority">The priority.</param>
        /// <param name="waitMode">Specifies whether the call is blocking until all data is written or not.</param>
        /// <param name="storageMode">The storage mode.</param>
        /// <param name="cancellationToken">
        /// Propagates notification that saving should be canceled.
        /// </param>
        /// <param name="onFinishedAction">
        /// Optional function that is called, when saving is finished or canceled.
        /// </param>
        public static void Save(this ISg data, string fileName,
            Priority priority = Priority.Normal, WaitMode waitMode = WaitMode.Synchronous, StorageMode storageMode = StorageMode.Binary,
            CancellationToken cancellationToken = default(CancellationToken),
            Action onFinishedAction = null)
        {
            // The cast runs before Storage.Save is called. A node that is not IFieldCodeable
            // therefore throws ArgumentException and nothing reaches storage. By default the call
            // blocks until writing ends and uses the binary format.
            Storage.Save(AsIFieldCodeable(data),
                fileName,
                priority, waitMode, storageMode,
                cancellationToken,
                onFinishedAction
                );
        }

        /// <summary>
        /// Dynamic-casts an ISg instance to IFieldCodeable.
        /// </summary>
        /// <param name="self">This instance.</param>
        /// <returns>The value of the cast operation.</returns>
        /// <exception cref="ArgumentException">Thrown if the dynamic cast failed.</exception>
        private static IFieldCodeable AsIFieldCodeable(this ISg self)
        {
            // If self is null, the cast yields null and self.GetType() then throws
            // NullReferenceException, so callers must pass a non-null node.
            var result = self as IFieldCodeable;
            if (result == null)
            {
                throw new ArgumentException($"{self.GetType().Name} does not implement IFieldCodeable. " +
                    "The convention is that a class implementing ISg should also implement IFieldCodeable.");
            }
            return result;
        }
    }
}
