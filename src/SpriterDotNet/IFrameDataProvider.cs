/*
 * Builds FrameData for a time step from one or two animations and a factor.
 */
namespace SpriterDotNet {
	public interface IFrameDataProvider {
		FrameData GetFrameData(float time, float deltaTime, float factor, SpriterAnimation first, SpriterAnimation second = null);
	}
}
