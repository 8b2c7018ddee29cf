/*
 * Holds the data for one inform message: text, optional icon, priority and a display timestamp.
 * The == and != operators compare only id, while Equals and GetHashCode keep default struct
 * behaviour. NULL, with id -1, marks an empty slot.
 */
using System;
using UnityEngine;

namespace Undying
{
	public struct InformData : IComparable<InformData>
	{
		public int id;

		public string informType;

		public string des;

		public int priority;

		public Sprite sprite;

		public bool useSpriteBackground;

		public float time;

		public static InformData NULL = new InformData
		{
			id = -1
		};

		public int CompareTo(InformData data)
		{
			return priority.CompareTo(data.priority);
		}

		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return base.ToString();
		}

		/// <summary>
		/// Two entries with the same id are equal here even if their text, sprite or time differ.
		/// </summary>
		public static bool operator ==(InformData lhs, InformData rhs)
		{
			return lhs.id == rhs.id;
		}

		public static bool operator !=(InformData lhs, InformData rhs)
		{
			return lhs.id != rhs.id;
		}
	}
}
