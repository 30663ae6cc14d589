/*
 * Supplies TransitionKit with a shader, mesh and texture, plus an IEnumerator for when the screen
 * is obscured.
 */
using UnityEngine;
using System.Collections;

namespace Prime31.TransitionKit
{
	public interface TransitionKitDelegate
	{
		Shader shaderForTransition();
		Mesh meshForDisplay();
		Texture2D textureForDisplay();
		IEnumerator onScreenObscured( TransitionKit transitionKit );
	}
}
