using UnityEngine;
using System.Collections.Generic;

public interface ICopyable
{
	void CopyTo(object item);
}

///<summary>
/// A CleanList is a linked list that works on a list of nodes that are recycled when removed.
/// AddLast() dynamically grows the size of the list, never shrinks.
/// RemoveFirst() just points to the next object in the list, doesn't delete.
/// The intention is to keep a consistent list of pooled objects, avoiding the expense of 
/// garbage collection when creating and deleting objects.
///</summary>
public class CleanList<T> where T : ICopyable, new()  
{
	List<ListNode<T>> _nodes;
	int _capacity;
	
	int _first = -1;
	int _last = -1;
	
	public CleanList(int initialCapacity) {
		if (initialCapacity < 1) { 
			Debug.LogError("Capacity less than 1");
			throw new System.ArgumentOutOfRangeException();
		}
		_nodes = new List<ListNode<T>>(initialCapacity);
		_capacity = initialCapacity;
	}

    public int Count {
		get {
			if (_first == -1) 
				return 0;
			else if (_first > _last)
				return _capacity - _first + _last + 1;
			else
				return _last - _first + 1;
		}
	}

	public ListNode<T> Last {
		get {
			if (_last != -1) {
				return _nodes[_last];
			}
			else 
				return null;
		}
	}
	
	public ListNode<T> First {
		get {
			if (_first != -1) {
				return _nodes[_first];
			}
			else 
				return null;
		}
	}
	
	public bool IsEmpty {
		get {
			return _first == -1;
		}
	}
	
	void AddCapacity(int newCapacity) {
		Debug.Log("expanding capacity to " + newCapacity);
		if (_first != 0) {
			// We're not at the beginning of the list, find the last and copy the list to the head.
			List<ListNode<T>> newNodes = new List<ListNode<T>>(newCapacity);
			for (var n = First; n != null; n = n.Next) {
				newNodes.Add(n);
			}
			_nodes = newNodes;
			_first = 0;
			_last = _nodes.Count - 1;
		}
		_capacity = newCapacity;
	}
	
	public void Print() {
		 for (int i = 0; i < _nodes.Count; i++) {
			string s = string.Empty; 
			s += i.ToString() + " " + ((_nodes[i].Value != null) ? _nodes[i].ToString() : "[null]");
			s += " p " + ((_nodes[i].Previous != null) ? _nodes[i].Previous.ToString() : "[null]");
			s += " n " + ((_nodes[i].Next != null) ? _nodes[i].Next.ToString() : "[null]");
			Debug.Log(s);
		 }
	}
	
	public string Status() {
		return "CleanList status: " + Count + "/" + _capacity + " " + _first + " - " + _last;
	}
	
	public void AddLast(T item) {
		ListNode<T> srcLast = (_last != -1) ? Last : null;
			
		int nextFreeLocation = NextIndex(_last);
		if (nextFreeLocation == _first) {
			AddCapacity(_capacity * 2);
			nextFreeLocation = NextIndex(_last);
		}
		
		if (nextFreeLocation >= _nodes.Count) {
			_last = nextFreeLocation;
			_nodes.Add(new ListNode<T>(new T(), null, null));
		}
		var lastToAdd = _nodes[nextFreeLocation];
		item.CopyTo(lastToAdd.Value);
		
		
		if (IsEmpty) _first = nextFreeLocation;
		if (srcLast != null)
			srcLast.SetLinks(srcLast.Previous, lastToAdd);
		lastToAdd.SetLinks(srcLast, null);
		_last = nextFreeLocation;
	}
	
	
	public void RemoveFirst() {
		if (Count == 1) {
			// The only node goes: the list is empty again.
			_first = -1;
			_last = -1;
		}
		else if (Count > 0) {
			_first = NextIndex(_first);
			if (Count > 0)
				First.SetLinks(null, First.Next);
		}
	}
	
	int NextIndex(int current) {
		return (current + 1) % _capacity;
	}
}

public class ListNode<T>
{
	T _value;
	ListNode<T> _prev;
	ListNode<T> _next;
	
	public ListNode(T v, ListNode<T> prev, ListNode<T> next) {
		_value = v;
		_prev = prev;
		_next = next;
	}
	
	public ListNode<T> Previous {
		get {return _prev;}
	}
	
	public ListNode<T> Next {
		get { return _next; }
	}
	
	public T Value {
		get { return _value; }
	}
	
	internal void SetLinks(ListNode<T> prev, ListNode<T> next) {
		_prev = prev;
		_next = next;
	}
	
	public override string ToString ()
	{
		return "[ListNode " + ((_value != null) ? _value.ToString() : "[null]") + "]"; 
	}
}
