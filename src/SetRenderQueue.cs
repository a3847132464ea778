/*
 * In Awake, material i of this renderer gets render queue m_queues[i], stopping when either array
 * runs out.
 */
using UnityEngine;

public class SetRenderQueue : MonoBehaviour {

	[SerializeField] protected int[]		m_queues = {3000};
	
	protected void Awake () {
		Material[] mats = this.GetComponent<Renderer>().materials;
		for (int i = 0; i < mats.Length; i ++) {
			if (i >= m_queues.Length) {
				break;
			}
			mats[i].renderQueue = m_queues[i];
		}
	}
}
