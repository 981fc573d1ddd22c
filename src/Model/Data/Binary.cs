/*
 * VirtualBinary wraps an existing Binary and pairs it with its own stream and data type. Tree
 * navigation, icon, properties, check state and hashes are read through to the wrapped binary, but
 * ToStream returns the wrapper's stream. Binary is the abstract base for binary tree items: it
 * fixes meaning, model type and data type to Binary and leaves IsEmpty and ToStream to subclasses.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Xml.Serialization;
using Model.Data.Storage;
using Model.Data.Storage.Factory;

namespace Model.Data
{
	public class VirtualBinary : Binary
	{
		#region Members
		protected Binary originalBinary_ = null;
		protected Stream stream_ = Stream.Null;
		#endregion

		#region Init

		/// <summary>
		/// The base gets the wrapped binary's parent (null when that parent is not a TreeItem) and
		/// its counters. dataType then replaces the DataType.Binary set by the Binary constructor,
		/// and a null stream leaves stream_ as Stream.Null.
		/// </summary>
		public VirtualBinary(Stream stream, Binary binary, DataType dataType)
			: base(binary.Parent as TreeItem, binary.Counters)
		{
			this.originalBinary_ = binary;
			this.dataType_ = dataType;
			if (stream != null)
				this.stream_ = stream;
		}
		#endregion

		public override IconType Icon
		{
			get
			{
				return originalBinary_.Icon;
			}
			// This setter throws NotSupportedException, as do the Properties, CheckState and
			// Hashes setters, so a virtual binary cannot change those values on the wrapped
			// binary.
			set
			{
				throw new NotSupportedException();
			}
		}
		public override Properties Properties
		{
			get
			{
				return originalBinary_.Properties;
			}
			set
			{
				throw new NotSupportedException();
			}
		}
		public override CheckState CheckState
		{
			get
			{
				return originalBinary_.CheckState;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public override Hashes Hashes
		{
			get
			{
				return originalBinary_.Hashes;
			}
			set
			{
				throw new NotSupportedException();
			}
		}
		public override InternalInfo InternalInfo
		{
			get
			{
				return originalBinary_.InternalInfo;
			}
			// Unlike the other setters, this one writes through and changes the wrapped binary.
			set
			{
				originalBinary_.InternalInfo = value;
			}
		}
		/// <summary>
		/// Does nothing, so committing a virtual binary leaves the wrapped binary untouched.
		/// </summary>
		public override void Commit()
		{
		}

		public override Stream ToStream()
		{
			return stream_;
		}

		public override bool HasChildren()
		{
			return originalBinary_.HasChildren();
		}
		public override void AddChild(AbstractItemModel child)
		{
			originalBinary_.AddChild(child);
		}
		public override void RemoveChild(AbstractItemModel child)
		{
			originalBinary_.RemoveChild(child);
		}
		public override TreePath GetPath()
		{
			return originalBinary_.GetPath();
		}
		public override AbstractItemModel ExpandPath(TreePath path)
		{
			return originalBinary_.ExpandPath(path);
		}
		protected override IEnumerator<AbstractItemModel> GetCustomEnumerator()
		{
			throw new NotSupportedException();
		}

		public override bool CanFetchMore()
		{
			return originalBinary_.CanFetchMore();
		}
		public override void FetchMore(out AbstractItemModel model)
		{
			originalBinary_.FetchMore(out model);
		}
		public override Boolean IsEmpty()
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Abstract base value type binary data
	/// </summary>
	public abstract class Binary : TreeItem
	{
		#region Enum
		public enum AccessMode
		{
			Read,
			Write,
			Overwrite,
			Append,
			/// <summary>
			/// Same as Read: a stream opened so can only be read.
			/// </summary>
			ReadOnly = Read
		}
		#endregion

		#region Constants
		public static readonly uint NoCache = 0;
		#endregion

		#region Init
		public Binary(TreeItem parent, Counters counters)
			: base(parent, Meaning.Binary, ModelType.Binary, DataType.Binary, counters)
		{}

		#endregion
		/// <summary>
		/// Throws NotSupportedException unless a subclass overrides it.
		/// </summary>
		public override int SubItemsCount
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		#region Abstract Methodes
		public abstract Boolean IsEmpty();
		public abstract Stream ToStream();
		#endregion
	}
}
