/*
 * Smooths a stream of readings in two stages: each value goes into a short ring buffer, and each
 * time that buffer's capacity worth of values has been added, their mean is stored in a second
 * ring buffer of window averages. Init empties both buffers and restarts the count.
 */
using System.Linq;

namespace FA450CalDev.Model
{
    public class SampleBuffer
    {
        RingBuffer<double> ValueBuffer;
        RingBuffer<double> AverageBuffer;
        private int _cnt;

        public SampleBuffer(int capacityValueBuffer, int capacityAverageBuffer)
        {
            ValueBuffer = new RingBuffer<double>(capacityValueBuffer);
            AverageBuffer = new RingBuffer<double>(capacityAverageBuffer);
        }

        public void Init()
        {
            ValueBuffer.Clear();
            AverageBuffer.Clear();
            _cnt = 0;
        }

        public void Add(double val)
        {
            ValueBuffer.Add(val);
            // _cnt counts additions since the last snapshot, not buffer fill. With
            // capacityValueBuffer 10, every tenth Add appends ValueBuffer's current mean to
            // AverageBuffer and resets _cnt to 0.
            if(++_cnt >= ValueBuffer.Capacity)
            {
                _cnt = 0;
                AverageBuffer.Add(ValueBuffer.Average());
            }
        }

        public double Average
        {
            get
            {
                // The recent window and the history of window means are weighted equally. For
                // example, a window mean of 4 and a history mean of 2 give 3. Before the first
                // snapshot, only the window mean is used.
                if(AverageBuffer.Count > 0)
                    return (ValueBuffer.Average() + AverageBuffer.Average()) / 2;
                else
                    return ValueBuffer.Average();
            }
        }
    }
}
