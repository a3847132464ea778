/*
 * Builds a ribbon mesh each frame behind the moving transform from timed position samples that
 * expire after time seconds. LateUpdate drops expired samples and adds one once the object has
 * moved more than minDistance. It then rebuilds the mesh: two vertices per sample offset along the
 * sample's width axis, colors and UVs from sample age, and two triangles joining each pair of
 * neighbouring samples.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class WaveTrail : MonoBehaviour {
	public class TrailSection {
		public Vector3 point;
		public Vector3 upDir;
		public float time;
	}
	
	private MeshFilter meshFilter;
	
	public float startWidth = 1;
	public float endWidth = 2;
	public float time = 2.0f;
	public float minDistance = 0.1f;
	
	public Color startColor = Color.white;
	public Color endColor = Color.clear;
	
	private List<TrailSection> sections = new List<TrailSection>();
	
	void Start () {
		meshFilter = GetComponent<MeshFilter>();
	}

	void LateUpdate () {
		Vector3 position = transform.position;
		float now = Time.time;
		
		// remove old sections
		while(sections.Count > 0 && now > sections[0].time + time)
			sections.RemoveAt(0);

		// add new section
		if(sections.Count == 0 || (sections[sections.Count - 1].point - position).sqrMagnitude > minDistance * minDistance) {
			TrailSection section = new TrailSection();
			section.point = position;
			// The width axis is the object's local -X at sampling time and stays fixed for that
			// sample.
			section.upDir = transform.TransformDirection(-Vector3.right); 
			section.time = now;
			sections.Add(section);
		}
		
		// regenerate mesh
		Mesh mesh = meshFilter.mesh;
		mesh.Clear();
		
		// Fewer than two samples leave the mesh empty after Clear.
		if(sections.Count < 2)
			return;
		
		Vector3[] vertices = new Vector3[sections.Count * 2];
		Color[] colors = new Color[sections.Count * 2];
		Vector2[] uvs = new Vector2[sections.Count * 2];
		TrailSection lastSection = sections[0];
		TrailSection currentSection = sections[0];
		Matrix4x4 worldToLocalMatrix = transform.worldToLocalMatrix;
		// i=0 is the oldest sample and gets endWidth: with widths 1 and 2 and 5 samples the step
		// is 0.2, giving 2, 1.8, 1.6, 1.4, 1.2.
		float segmentWidth = ((endWidth - startWidth)/ sections.Count);
		for(int i = 0; i < sections.Count; i++) {
			lastSection = currentSection;
			currentSection = sections[i];
			
			float age = 0.0f;
			
			// The newest sample keeps age 0, so the head always uses startColor and u=0.
			if(i != sections.Count - 1) {
				age = Mathf.Clamp01((Time.time - currentSection.time) / time);
			}

			Vector3 upDir = currentSection.upDir;
            float width = endWidth - segmentWidth * i;
			
			// Points are converted to local space because the mesh is drawn with this object's
			// transform.
			vertices[i * 2 + 0] = worldToLocalMatrix.MultiplyPoint(currentSection.point - upDir * width / 2);
            vertices[i * 2 + 1] = worldToLocalMatrix.MultiplyPoint(currentSection.point + upDir * width / 2);
			uvs[i * 2 + 0] = new Vector2(age, 0.0f);
			uvs[i * 2 + 1] = new Vector2(age, 1.0f);
			
			Color col = Color.Lerp(startColor, endColor, age);
			colors[i * 2 + 0] = col;
			colors[i * 2 + 1] = col;
		}
		
		// Each neighbouring pair of samples forms a quad of two triangles, so n samples need
		// (n-1)*6 indices.
		int[] indices = new int[(sections.Count-1) * 6];
		for(int i = 0; i < indices.Length/6; i++) {
			indices[i * 6] = i * 2;
			indices[i * 6 + 1] = i * 2 + 1;
			indices[i * 6 + 2] = i * 2 + 2;
			
			indices[i * 6 + 3] = i * 2 + 2;
			indices[i * 6 + 4] = i * 2 + 1;
			indices[i * 6 + 5] = i * 2 + 3;
		}
		
		// Vertices are set before triangles so the new indices are checked against the new vertex
		// count.
		mesh.vertices = vertices;
		mesh.colors = colors;
		mesh.uv = uvs;
		mesh.triangles = indices;
	}
}
