/*
 * For a given SpriterEntity, creates the sprite, sound and frame-data providers, typed by sprite
 * and sound asset types.
 */
namespace SpriterDotNet {
	public interface IProviderFactory<TSprite, TSound> {
		IAssetProvider<TSprite> GetSpriteProvider(SpriterEntity entity);
		IAssetProvider<TSound> GetSoundProvider(SpriterEntity entity);
		IFrameDataProvider GetDataProvider(SpriterEntity entity);
	}
}
