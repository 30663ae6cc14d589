/*
 * Turns input text into a Spriter instance, and CanParse lets a caller test the input before
 * calling Parse.
 */
namespace SpriterDotNet {
	public interface ISpriterParser {

		// Can the parser parse the given input?
		// The implementation should be as lazy as possible.
		// This method can throw.
		bool CanParse(string data);

		// Parses data into a Spriter instance.
		// This method can throw.
		Spriter Parse(string data);
	}
}
