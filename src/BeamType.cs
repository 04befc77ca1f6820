using FlatRedBall;
using FlatRedBall.Graphics;
namespace PrismaticXNA
{
	/// <summary>
	/// The beam kinds an entity can be drawn as.
	/// </summary>
	public enum BeamType
	{
		GuideBeam,
		FullBeam,
		TestBeam
	}
}
