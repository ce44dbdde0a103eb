using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;

public class DiskCachedQueue<T>
{
    private readonly string directory;
    private readonly long maxBytes;
    private readonly Func<T, byte[]> serializer;
    private readonly Func<byte[], T> deserializer;

    private Queue<long> fileNumbers;
    private long nextNumber;
    private long bytesUsed;

    /// <summary>
    /// Sets up a DiskCachedQueue
    /// </summary>
    /// <param name="directory">Directory for the cache to live in.</param>
    /// <param name="maxBytes">Maximum bytes on disk for this cache</param>
    /// <param name="serializer">Serializer for the queued object, must not be null.</param>
    /// <param name="deserializer">Deserializer for the queued object, must not be null.</param>
    public DiskCachedQueue(string directory, long maxBytes, Func<T, byte[]> serializer, Func<byte[], T> deserializer)
    {
        this.directory = directory;
        this.maxBytes = maxBytes;
        this.serializer = serializer;
        this.deserializer = deserializer;

        fileNumbers = new Queue<long>();

        // Load queue
        Directory.CreateDirectory(directory);
        var queueFiles = Directory.GetFiles(directory, "*.queueitem");
        foreach(var filePath in queueFiles)
        {
            // Parse number from file.
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            long fileNumber;
            if(!long.TryParse(fileName, out fileNumber))
            {
                Debug.LogError("Could not parse queue file number in " + filePath);
                continue;
            }

            // Sum up existing bytes
            var length = new FileInfo(filePath).Length;

            bytesUsed += length;

            // Queue it up
            fileNumbers.Enqueue(fileNumber);

            // Check for continuous number
            if(fileNumber >= nextNumber)
            {
                nextNumber = fileNumber + 1;
            }
        }
        // The directory lists the files in no particular order: the queue's order is the numbers'.
        fileNumbers = new Queue<long>(fileNumbers.OrderBy(number => number));

        DequeueUntilUnderSpaceLimit();
    }

    /// <summary>
    /// Enqueues an item.
    /// </summary>
    /// <param name="item"></param>
    /// <returns>True if item was succssfully enqueued.</returns>
    public bool TryEnqueue(T item)
    {
        var number = nextNumber++;
        var path = FilePath(number);

        // Save item
        try
        {
            var bytes = serializer(item);
            if(bytes.Length <= maxBytes)
            {
                File.WriteAllBytes(path, bytes);
                bytesUsed += bytes.Length;
            }
            else
            {
                // Throw away all items before discarding the new item if it is too big.
                DequeueAll();
                Debug.LogWarning(
                    "Enqueued item too large: " + bytes.Length + " > " + maxBytes);
                return false;
            }
        }
        catch(Exception e)
        {
            Debug.LogException(e);
            return false;
        }

        fileNumbers.Enqueue(number);
        DequeueUntilUnderSpaceLimit();
        return true;
    }

    public int Count
    {
        get { return fileNumbers.Count; }
    }

    /// <summary>
    /// Removes the oldest item from the queue and returns it if the dequeque was
    /// successful.
    /// </summary>
    /// <param name="item"></param>
    /// <returns>True if item was succssfully dequeued.</returns>
    public bool TryDequeue(out T item)
    {
        return TryDequeueImpl(out item, true);
    }

    /// <summary>
    /// Removes the oldest item from the queue if the dequeque was
    /// successful.
    /// </summary>
    /// <returns>True if item was succssfully dequeued.</returns>
    public bool TryDequeue()
    {
        T item;
        return TryDequeueImpl(out item, false);
    }


    private bool TryDequeueImpl(out T item, bool deserialize)
    {
        if(fileNumbers.Count == 0)
        {
            item = default(T);
            return false;
        }
        var fileNumber = fileNumbers.Dequeue();
        var path = FilePath(fileNumber);

        try
        {
            byte[] bytes = File.ReadAllBytes(path);
            File.Delete(path);
            bytesUsed -= bytes.Length;

            if(deserialize)
            {
                item = deserializer(bytes);
            }
            else
            {
                item = default(T);
            }
            return true;
        }
        catch(Exception e)
        {
            Debug.LogException(e);
            item = default(T);
            return false;
        }
    }

    public T[] DequeueAll()
    {
        var items = new List<T>();
        while(fileNumbers.Count > 0)
        {
            T item;
            if(TryDequeue(out item))
            {
                items.Add(item);
            }
        }
        return items.ToArray();
    }

    public void Clear()
    {
        DequeueAll();
    }

    public T[] ToArray()
    {
        var items = new List<T>();
        foreach(var number in fileNumbers)
        {
            var path = FilePath(number);
            var bytes = File.ReadAllBytes(path);
            items.Add(deserializer(bytes));
        }
        return items.ToArray();
    }

    private void DequeueUntilUnderSpaceLimit()
    {
        while(bytesUsed > maxBytes)
        {
            if(fileNumbers.Count == 0)
            {
                // Should not happen, cache is supposed to accurately know the bytes used.
                Debug.LogError("BUG in PersistentQueue. queue is empty but bytesUsed is > 0");
                break;
            }
            Debug.Log("PersistentQueue " + directory + " over space limit: dequeueing item.");
            T item;
            TryDequeue(out item); // Whether or not we succeeded to remove something, try again
        }
    }

    private string FilePath(long fileNumber)
    {
        return directory + Path.DirectorySeparatorChar + fileNumber + ".queueitem";
    }
}
