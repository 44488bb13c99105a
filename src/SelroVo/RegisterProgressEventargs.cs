/*
 * Carries a progress percentage and the name of the file currently being registered.
 */
using System;

namespace SelroVo;

public class RegisterProgressEventargs : EventArgs
{
	public int Percent { get; }

	public string FileName { get; }

	public RegisterProgressEventargs(int percent, string filename)
	{
		Percent = percent;
		FileName = filename;
	}
}
