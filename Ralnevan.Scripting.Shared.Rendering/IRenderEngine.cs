/*
 * A disposable engine that renders one or several field property lists into a RenderResult, lists
 * its fonts and accepts a resolution.
 */
using System;

namespace Ralnevan.Scripting.Shared.Rendering
{
	public interface IRenderEngine : IDisposable
	{
		RenderResult Render(FieldPropertyList propertyList);
		RenderResult Render(FieldPropertyList[] propertyList);

		string[] GetBitmapFonts();
		string[] GetScaleableFonts();

		void ReleaseFonts();

		void SetResolution(int dpmm);
		bool IsDisposed();
	}
}
