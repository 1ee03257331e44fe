/*
 * Draws the button wholly from skin images chosen by its state. The mouse handlers only record
 * hover and press flags, and the image and colour setters invalidate so a change shows on the next
 * paint. OnPaint picks one image from those flags, Enabled and Focused, then writes the caption
 * over it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SkinLib
{
	/// <summary>
	/// A button drawn from the skin's images: Default at rest, Hover under the mouse, Down while
	/// pressed, Up once released while it keeps the focus, Disabled when disabled; its caption
	/// is drawn over the image in TextColour.
	/// </summary>
	public class SkinnedButton : Button
	{
		private Image m_defaultImage;
		private Image m_upImage;
		private Image m_hoverImage;
		private Image m_downImage;
		private Image m_disabledImage;
		/// <summary>
		/// Black until set; SkinManager.Reskin passes the current colour as its fallback, so a skin
		/// without textColour leaves it black.
		/// </summary>
		private Color m_textColour = Color.Black;
		private bool m_hover;
		private bool m_down;

		public Image DefaultImage
		{
			get { return m_defaultImage; }
			set { m_defaultImage = value; Invalidate(); }
		}

		public Image UpImage
		{
			get { return m_upImage; }
			set { m_upImage = value; Invalidate(); }
		}

		public Image HoverImage
		{
			get { return m_hoverImage; }
			set { m_hoverImage = value; Invalidate(); }
		}

		public Image DownImage
		{
			get { return m_downImage; }
			set { m_downImage = value; Invalidate(); }
		}

		public Image DisabledImage
		{
			get { return m_disabledImage; }
			set { m_disabledImage = value; Invalidate(); }
		}

		public Color TextColour
		{
			get { return m_textColour; }
			set { m_textColour = value; Invalidate(); }
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			m_hover = true;
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			m_hover = false;
			base.OnMouseLeave(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			m_down = true;
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			m_down = false;
			base.OnMouseUp(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Precedence is disabled, then pressed, then hovered, then focused, then default; a
			// hovered button that still has the focus shows Hover, not Up.
			Image image = m_defaultImage;
			if (!Enabled)
			{
				image = m_disabledImage;
			}
			else if (m_down)
			{
				image = m_downImage;
			}
			else if (m_hover)
			{
				image = m_hoverImage;
			}
			else if (Focused)
			{
				image = m_upImage;
			}

			// A state whose image is null draws only the back colour and the caption: with
			// DisabledImage unset, a disabled button is a plain rectangle with its text.
			e.Graphics.Clear(BackColor);
			if (image != null)
			{
				e.Graphics.DrawImage(image, ClientRectangle);
			}
			TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, m_textColour,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}
	}
}
