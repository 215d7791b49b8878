/*
 * Contract for an object that is told about intercepted keys by virtual-key code.
 */
using System;
using System.Timers;

namespace HardwareService {
	public interface IKeyInterceptTarget {
		void NotifyKeyHit(Int32 vkCode);
	}

}
