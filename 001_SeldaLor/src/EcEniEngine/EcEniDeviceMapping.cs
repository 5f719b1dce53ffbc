using System.Collections.Generic;

namespace EcEniEngine
{
    /// <summary>
    /// Process image data of a device that belongs to the master rather than to a slave.
    /// </summary>
    public class EcEniDeviceMapping
    {
        public class TraceDataMapping
        {
            public List<EcEniTraceDataVariable> Variables { get; private set; }

            public TraceDataMapping()
            {
                Variables = new List<EcEniTraceDataVariable>();
            }
        }

        /// <summary>
        /// The trace variables the master places in the process image.
        /// </summary>
        public TraceDataMapping TraceData { get; private set; }

        public EcEniDeviceMapping()
        {
            TraceData = new TraceDataMapping();
        }
    }

    public class EcEniTraceDataVariable
    {
        public string Name { get; set; }

        public uint BitOffset { get; set; }

        public uint BitSize { get; set; }

        public string DataType { get; set; }
    }
}
