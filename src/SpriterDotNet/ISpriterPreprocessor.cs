/*
 * Defines a single void step applied to a Spriter instance.
 */
namespace SpriterDotNet {
	public interface ISpriterPreprocessor {

		// Preprocess the given Spriter instance.
		// This method is called after parsing and before providing the instance to the users.
		// This method can throw.
		void Preprocess(Spriter spriter);
	}
}
