/*
 * Empty component whose only effect is requiring an AudioSource.
 */
using UnityEngine;

namespace JallaRio.Components
{
	[RequireComponent(typeof(AudioSource))]
	public class MicrophoneInput : MonoBehaviour
	{
	}
}
