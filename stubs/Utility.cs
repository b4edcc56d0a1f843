// Small working replacement of the helper library Utility: Win32 (managed stand-ins for the few
// user32 calls the profiler makes; Mono on Linux has no user32) and Localizer (replaces the
// resource tags that designer code puts in Text properties). Only the members the profiler calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NationalInstruments.TestStand.Interop.API;

namespace NationalInstruments.TestStand.Utility
{
	public static class Win32
	{
		public const int WM_KEYDOWN = 0x100;

		public enum VirtualKeyStates { VK_SHIFT = 0x10, VK_CONTROL = 0x11, VK_MENU = 0x12 }

		/// <summary>No native window messages here: always returns IntPtr.Zero.</summary>
		public static IntPtr SendMessage(HandleRef hWnd, uint msg, IntPtr wParam, IntPtr lParam)
		{
			return IntPtr.Zero;
		}

		/// <summary>The high bit (0x8000) is set while the modifier key is down.</summary>
		public static short GetKeyState(int virtualKey)
		{
			Keys key;
			switch ((VirtualKeyStates)virtualKey)
			{
				case VirtualKeyStates.VK_SHIFT: key = Keys.Shift; break;
				case VirtualKeyStates.VK_CONTROL: key = Keys.Control; break;
				case VirtualKeyStates.VK_MENU: key = Keys.Alt; break;
				default: return 0;
			}
			return (Control.ModifierKeys & key) != 0 ? unchecked((short)0x8000) : (short)0;
		}

		public static IntPtr GetActiveWindow()
		{
			Form form = Form.ActiveForm;
			return form != null && form.IsHandleCreated ? form.Handle : IntPtr.Zero;
		}

		/// <summary>Activates the form owning the handle; false when no form of this process owns it.</summary>
		public static bool SetForegroundWindow(HandleRef hWnd)
		{
			Control control = hWnd.Handle == IntPtr.Zero ? null : Control.FromHandle(hWnd.Handle);
			Form form = control as Form ?? (control != null ? control.FindForm() : null);
			if (form == null || form.IsDisposed) return false;
			MethodInvoker activate = delegate
			{
				if (form.WindowState == FormWindowState.Minimized) form.WindowState = FormWindowState.Normal;
				form.Activate();
				form.BringToFront();
			};
			if (form.InvokeRequired) form.BeginInvoke(activate); else activate();
			return true;
		}
	}

	public class Localizer
	{
		readonly Engine mEngine;
		readonly HashSet<object> mDone = new HashSet<object>();  // each control or item once

		public Localizer(Engine engine, object unused)
		{
			mEngine = engine;
		}

		/// <summary>
		/// Replaces every Text that is a tag of the category by its resource string: the form,
		/// its controls, tool strip items (menus and submenus), and context menus, including
		/// those only held in fields or in the form's components. Texts without a string stay.
		/// </summary>
		public void LocalizeForm(Form form, string category, bool unused)
		{
			mDone.Clear();
			LocalizeControl(form, category);
			for (Type t = form.GetType(); t != null && t != typeof(Form); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value = f.GetValue(form);
					if (value is ContextMenuStrip) LocalizeControl((Control)value, category);
					else if (value is IContainer)
						foreach (IComponent c in ((IContainer)value).Components)
							if (c is ContextMenuStrip) LocalizeControl((Control)c, category);
				}
			}
		}

		void LocalizeControl(Control control, string category)
		{
			if (control is UpDownBase || !mDone.Add(control)) return;  // an up-down's Text is its value
			string text = Lookup(category, control.Text);
			if (text != control.Text) control.Text = text;
			ToolStrip strip = control as ToolStrip;
			if (strip != null) LocalizeItems(strip.Items, category);
			if (control.ContextMenuStrip != null) LocalizeControl(control.ContextMenuStrip, category);
			foreach (Control child in control.Controls) LocalizeControl(child, category);
		}

		void LocalizeItems(ToolStripItemCollection items, string category)
		{
			foreach (ToolStripItem item in items)
			{
				if (!mDone.Add(item)) continue;
				string text = Lookup(category, item.Text);
				if (text != item.Text) item.Text = text;
				ToolStripDropDownItem dropDown = item as ToolStripDropDownItem;
				if (dropDown != null && dropDown.HasDropDownItems) LocalizeItems(dropDown.DropDownItems, category);
			}
		}

		string Lookup(string category, string tag)
		{
			if (string.IsNullOrWhiteSpace(tag) || mEngine == null) return tag;
			object found;
			string text = mEngine.GetResourceString(category, tag, tag, out found);
			return found is bool && (bool)found && text != null ? text : tag;
		}
	}
}
