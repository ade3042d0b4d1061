// Stand-in for Unity's inspector and serialization attributes: markers with no behaviour here.
using System;

namespace UnityEngine
{
	public class PropertyAttribute : Attribute { }
	/// <summary>
	/// These attributes drop their arguments, unlike Unity's, so the min and max of a Range cannot
	/// be read back here.
	/// </summary>
	public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute( float min, float max ) { } }
	public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute( string tooltip ) { } }
	public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute( string header ) { } }
	public sealed class SpaceAttribute : PropertyAttribute { }
	public sealed class ColorUsageAttribute : PropertyAttribute { public ColorUsageAttribute( bool showAlpha, bool hdr ) { } }
	public sealed class GradientUsageAttribute : PropertyAttribute { public GradientUsageAttribute( bool hdr ) { } }
	public sealed class HideInInspector : Attribute { }
	public sealed class SerializeField : Attribute { }
	public sealed class ExecuteInEditMode : Attribute { }

	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string menuName { get; set; }
		public int order { get; set; }
	}
}

namespace UnityEngine.Serialization
{
	public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute( string oldName ) { } }
}
