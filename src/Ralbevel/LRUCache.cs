/*
 * Keeps at most capacity key/value pairs and discards the least recently used one when a new key
 * would exceed the limit. A linked list holds the entries from most to least recently used, and a
 * dictionary maps each key to its list node. This makes lookup, moving to the front and eviction
 * from the back take constant time. Set, GetOrDefault hits and GetOrCreate all move the touched
 * entry to the front.
 */
using System;
using System.Collections.Generic;

namespace Ralbevel {

public class LRUCache<K,V> {
  private LinkedList<Entry> entries = new LinkedList<Entry>();
  private Dictionary<K, LinkedListNode<Entry>> lookup = new Dictionary<K, LinkedListNode<Entry>>();

  public LRUCache(int capacity) {
    if (capacity < 1) {
      throw new ArgumentException("Invalid capacity: " + capacity);
    }
    this.capacity = capacity;
  }

  public int capacity { get; private set; }
  public int numElements { get { return lookup.Count; } }

  public void Clear() {
    entries.Clear();
    lookup.Clear();
  }

  public void Set(K key, V value) {
    LinkedListNode<Entry> node;
    if (lookup.TryGetValue(key, out node)) {
      // A previous entry for the same key - replace it and move it to MRU position
      entries.Remove(node);
      node.Value = new Entry(key, value);
      entries.AddFirst(node);
    } else {
      node = entries.AddFirst(new Entry(key, value));
      lookup[key] = node;

      EvictIfFull();
    }
  }

  /// <summary>
  /// Runs only after a new key is inserted, so at most one entry is over the limit. With capacity
  /// 2, inserting A and then B leaves A last, and setting C evicts A.
  /// </summary>
  private void EvictIfFull() {
    if (lookup.Count > capacity) {
      lookup.Remove(entries.Last.Value.key);
      entries.RemoveLast();
    }
  }

  /// <summary>
  /// Checks presence without refreshing the entry's position.
  /// </summary>
  public bool Contains(K key) {
    return lookup.ContainsKey(key);
  }

  public V GetOrDefault(K key) {
    LinkedListNode<Entry> node;
    if (lookup.TryGetValue(key, out node)) {
      entries.Remove(node);
      entries.AddFirst(node);
      return node.Value.value;
    }
    return default(V);
  }

  public V GetOrCreate(K key, Func<V> valueFunc) {
    LinkedListNode<Entry> node;
    if (lookup.TryGetValue(key, out node)) {
      entries.Remove(node);
      entries.AddFirst(node);
      return node.Value.value;
    }

    var value = valueFunc();
    Set(key, value);

    return value;
  }

  public void Remove(K key) {
    LinkedListNode<Entry> node;
    if (lookup.TryGetValue(key, out node)) {
      lookup.Remove(key);
      entries.Remove(node);
    }
  }

  private struct Entry {
    public K key;
    public V value;

    public Entry(K key, V value) {
      this.key = key;
      this.value = value;
    }
  }
}

}
