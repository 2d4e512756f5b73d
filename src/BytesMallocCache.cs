/*
 * Pools byte arrays in power-of-two size classes from 256 to 65536 bytes, nine in all, each held
 * by a BytesSizeObjectCacheQueue. BytesMallocCache.Malloc takes the smallest class that fits, and
 * Free returns an array to the class whose size equals its length, so arrays are reused instead of
 * reallocated. Each queue serves its one-array spare slot before its queue.
 */
using System.Collections.Generic;

namespace ProtoCSStruct
{
    public class BytesSizeObjectCacheQueue
    {
        private int _size;
        private object _locker;
        private Queue<byte[]> _cachedQueue;
        private byte[] _bytes = null;

        public BytesSizeObjectCacheQueue(int size)
        {
            _size = size;
            _locker = new object();
            _cachedQueue = new Queue<byte[]>();
        }

        public int Size
        {
            get { return _size; }
        }

        public byte[] Malloc()
        {
            if (_bytes != null)
            {
                var bytes = _bytes;
                _bytes = null;
                return bytes;
            }

            if (_cachedQueue.Count > 0)
            {
                return _cachedQueue.Dequeue();
            }

            //您可能会觉得这里应该返回null而不是去分配内存，但是请记住Bytes应用是针对复用而创建的，
            //如果都丢给GC管理的话就失去了原来的意义，早晚会把大内存块给挤爆，
            //而如果是使用了这个缓存队列，当内存用到了一定程度的时候，缓存队列容量会自动稳固增长，以消除malloc操作。
            return new byte[_size];
        }

        public void Free(byte[] bytes)
        {
            // Free fills the spare slot first; later arrays wait in the queue in the order they
            // were returned.
            if (_bytes == null)
            {
                _bytes = bytes;
                return;
            }

            _cachedQueue.Enqueue(bytes);
        }
    }


    public class BytesMallocCache : Singleton<BytesMallocCache>
    {
        private const int MinBytesLength = 256;
        private const int MaxBytesLength = 1024 * 64; //as 64KB

        List<BytesSizeObjectCacheQueue> _list = new List<BytesSizeObjectCacheQueue>();

        public BytesMallocCache()
        {
            for (int capacity = MinBytesLength; capacity <= MaxBytesLength; capacity *= 2)
            {
                _list.Add(new BytesSizeObjectCacheQueue(capacity));
            }
        }

        public byte[] Malloc(int size)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                // Classes ascend, so the first fit is the smallest: a 300-byte request gets a
                // 512-byte array, and a request of 0 gets 256.
                if (size <= _list[i].Size)
                {
                    return _list[i].Malloc();
                }
            }

            // Requests above 65536 bytes get an exact-size array from outside the pool.
            return new byte[size];
        }

        public void Free(byte[] bytes)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                // Only exact lengths match, so an array from the oversized path, such as 100000
                // bytes, finds no class and is not kept.
                if (bytes.Length == _list[i].Size)
                {
                    _list[i].Free(bytes);
                    return;
                }
            }
        }
    }
}
