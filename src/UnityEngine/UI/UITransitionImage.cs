/*
 * Extends RawImage with a material built on the "UI Extensions/Transitions" shader, driven by a
 * transition texture, a cutoff and an alpha-inversion flag. The material exists only after Start,
 * so setter calls made before it only store values. Setters and every mesh rebuild push the
 * current values to the material.
 */
using UnityEngine;
using System;

namespace UnityEngine.UI{
	[RequireComponent(typeof(CanvasRenderer))]
	public class UITransitionImage : RawImage {
		Material _mat;
		[SerializeField]
		Texture m_TransitionTexture;

		[Range(-1, 1)]
		[SerializeField]
		float m_CutOff = 1f;

		[SerializeField]
		bool m_InvertAlpha;

		public Texture TransitionTexture{
			get{return m_TransitionTexture;}
			set{m_TransitionTexture = value; SetShaderDirty();}
		}

		public float CutOff{
			get{return m_CutOff;}
			set{
				// Values outside the range are clamped first, e.g. 1.5 becomes 1, and the shader
				// is updated only when the clamped value differs.
				value = Mathf.Clamp(value, -1, 1);

				if(m_CutOff != value){
					m_CutOff = value;
					SetShaderDirty();
				}
			}
		}

		public bool InvertAlpha{
			get{return m_InvertAlpha;}
			set{
				if(m_InvertAlpha != value){
					m_InvertAlpha = value;
					SetShaderDirty();
				}
			}
		}

		protected override void Start(){
			base.Start();

			var graph = this;

			if (graph != null){
				_mat = new Material(Shader.Find("UI Extensions/Transitions"));
				// 3000 is Unity's transparent render queue.
				_mat.renderQueue = 3000;
				SetShaderValues();

				graph.material = _mat;
			}
		}

		protected override void OnPopulateMesh(VertexHelper toFill){
			base.OnPopulateMesh(toFill);
			// Re-sending the values on each mesh rebuild keeps the material's _Color in step with
			// the graphic's color.
			SetShaderValues();
		}

		public void SetShaderDirty(){
			SetShaderValues();
		}


		public void SetShaderValues(){

			if(_mat != null){
				_mat.SetColor("_Color", color);
				_mat.SetFloat("_Cutoff", m_CutOff);
				_mat.SetTexture("_TransitionTex", m_TransitionTexture);

				if(m_InvertAlpha){
					// The shader gets the flag as an int, 1 when inverted and 0 otherwise.
					_mat.SetInt("_FlipAlphaMask", 1);
				}else{
					_mat.SetInt("_FlipAlphaMask", 0);
				}
			}

		}
	}
}
