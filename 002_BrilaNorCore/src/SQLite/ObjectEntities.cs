using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;

namespace BrilaNor.Core.SQLite
{
	/// <summary>
	/// A typed object kept in the object store under its id; each kind presets its own type.
	/// </summary>
	public abstract class ObjectEntityBase
	{
		public string Id { get; set; }
		public ObjectTypes ObjectType { get; set; }
	}

	public class IntegerObjectEntity : ObjectEntityBase
	{
		public IntegerObjectEntity () => ObjectType = ObjectTypes.Integer;
		public int Data { get; set; }
	}

	/// <summary>
	/// Holds plain text, and JSON when ObjectType is set to Json.
	/// </summary>
	public class StringObjectEntity : ObjectEntityBase
	{
		public StringObjectEntity () => ObjectType = ObjectTypes.String;
		public string Data { get; set; }
	}

	public class BooleanObjectEntity : ObjectEntityBase
	{
		public BooleanObjectEntity () => ObjectType = ObjectTypes.Boolean;
		public bool Data { get; set; }
	}

	public class BinaryFileObjectEntity : ObjectEntityBase
	{
		public BinaryFileObjectEntity () => ObjectType = ObjectTypes.File;
		public byte[] Data { get; set; }
		public string Filename { get; set; }
	}

	public class StandAloneModeMachineObjectEntity : ObjectEntityBase
	{
		public StandAloneModeMachineObjectEntity () => ObjectType = ObjectTypes.StandAloneModeMachine;
		public StandAloneModeMachine StandAloneModeMachine { get; set; }
	}
}
