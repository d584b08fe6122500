using System.IO;

namespace Microsoft.Bond
{
    /// <summary>
    /// Implementation of IMemoryStreamFactory for MemoryStream.
    /// </summary>
    class MemoryStreamFactory : IMemoryStreamFactory
    {
        /// <summary>
        /// Singleton instance of MemoryStreamFactory
        /// </summary>
        public static IMemoryStreamFactory Instance = new MemoryStreamFactory();

        /// <summary>
        /// The constructor is private, so Instance is the only object of this class.
        /// </summary>
        private MemoryStreamFactory() { }

        /// <summary>
        /// Creates an in memory stream with a default capacity.
        /// </summary>
        /// <returns>New memory stream.</returns>
        public MemoryStream CreateMemoryStream()
        {
            return new MemoryStream();
        }

        /// <summary>
        /// Creates an in memory stream with the specified capacity
        /// </summary>
        /// <param name="capacity">The initial capacity of the stream.</param>
        /// <returns>New memory stream.</returns>
        public MemoryStream CreateMemoryStream(int capacity)
        {
            // Capacity only preallocates the buffer. A negative value makes MemoryStream throw
            // ArgumentOutOfRangeException.
            return new MemoryStream(capacity);
        }
    }
}
