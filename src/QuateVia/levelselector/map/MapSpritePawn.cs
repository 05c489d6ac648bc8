/*
 * A map pawn drawn by a required SpriteRenderer, which is looked up once and cached. Picture and
 * Alpha act on that renderer, and an alpha change also recolors the child sprite renderers.
 */
using QuateVia.player;
using UnityEngine;

namespace QuateVia.levelselector.map {
	[RequireComponent(typeof(SpriteRenderer))]
	public class MapSpritePawn : MapPawn {
		private SpriteRenderer m_spriteRenderer = null;
		private SpriteRenderer[] m_spriteRendererChildren = null;

		protected SpriteRenderer PictureRenderer {
			get {
				if (m_spriteRenderer == null) {
					m_spriteRenderer = GetComponent<SpriteRenderer>();
				}
				return m_spriteRenderer;
			}
		}

		public virtual Sprite Picture {
			get {
				return PictureRenderer.sprite;
			}
			set {
				PictureRenderer.sprite = value;
			}
		}

		public override float Alpha {
			get {
				return PictureRenderer.color.a;
			}
			set {
				Color color = PictureRenderer.color;
				// An unchanged alpha returns early, so no child search or recoloring happens.
				// Children get the parent's whole color, RGB included, not just its alpha.
				if (color.a != value) {
					color.a = value;

					PictureRenderer.color = color;

					// Modify also alpha of all other sprite renderers
					// in the children of this.
					if (m_spriteRendererChildren == null) {
						// Children are collected once, on the first real alpha change, so
						// renderers added later are not included. The result also contains this
						// object's own renderer.
						m_spriteRendererChildren = GetComponentsInChildren<SpriteRenderer>();
					}
					for (int i = 0; i < m_spriteRendererChildren.Length; ++i) {
						m_spriteRendererChildren[i].color = color;
					}
				}
			}
		}

		public override MapLevelProgress.Pawn GetProgressData() {
			return new MapLevelProgress.Pawn(this.name, Positioner.GetPosition());
		}
	}
}
