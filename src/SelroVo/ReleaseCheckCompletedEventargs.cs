/*
 * Immutable event data for a finished release check, giving its status and an accompanying
 * message.
 */
using System;
using SelroVo.Enums;

namespace SelroVo;

public class ReleaseCheckCompletedEventargs : EventArgs
{
	public string Message { get; }

	public ReleaseCheckCompletedEventargs(ReleaseCheckStatus releaseStatus, string message)
	{
		ReleaseStatus = releaseStatus;
		Message = message;
	}

	public ReleaseCheckStatus ReleaseStatus { get; }
}
