/*
 * Keeps one shared registry that maps integer indexes to SpectrometerController instances, and
 * runs creation, lookup, teardown and task killing for one index or for all of them. The registry
 * is created lazily by the singleton property, and its constructor is private, so every caller
 * shares the same dictionary. Creating a controller at an index already in use first tears down
 * the old one through Deinitialize. The aggregate properties report false when no controller is
 * registered.
 */
using System.Collections.Generic;
using System.Linq;

namespace PasSpectrometerLibrarySpectrometerController
{
	public class MultiSpectrometersController
	{
		private static MultiSpectrometersController m_multiSpectrometersController;
		private Dictionary<int, SpectrometerController> m_spectrometerControllers = new Dictionary<int, SpectrometerController>();

		public static MultiSpectrometersController MultiSpectrometeresControllerSingleton
		{
			get
			{
				MultiSpectrometersController.m_multiSpectrometersController = MultiSpectrometersController.m_multiSpectrometersController ?? new MultiSpectrometersController();
				return MultiSpectrometersController.m_multiSpectrometersController;
			}
		}

		public bool IsReadyAll
		{
			get
			{
				// An empty registry counts as not ready, instead of the true that All would give
				// on no elements.
				if (this.m_spectrometerControllers.Count != 0)
					return this.m_spectrometerControllers.Values.All(el => el.IsReady);
				else
					return false;
			}
		}

		public bool IsBusyAny
		{
			get
			{
				if (this.m_spectrometerControllers.Count != 0)
					return this.m_spectrometerControllers.Values.Any(el => el.IsBusy);
				else
					return false;
			}
		}

		public int Count
		{
			get
			{
				return this.m_spectrometerControllers.Count;
			}
		}

		private MultiSpectrometersController()
		{
		}

		public SpectrometerController CreateSpectrometerController(int index)
		{
			SpectrometerController controller = null;
			if (this.m_spectrometerControllers.TryGetValue(index, out controller))
				this.Deinitialize(index);
			SpectrometerController spectrometerController = new SpectrometerController();
			this.m_spectrometerControllers[index] = spectrometerController;
			return spectrometerController;
		}

		public SpectrometerController GetSpectrometerController(int index)
		{
			SpectrometerController controller = null;
			if (!this.m_spectrometerControllers.TryGetValue(index, out controller))
				return null;
			return controller;
		}

		/// <summary>
		/// Calls DeinitializeController on the stored controller and then removes the entry; an
		/// unknown index is ignored.
		/// </summary>
		public void Deinitialize(int index)
		{
			SpectrometerController controller = null;
			if (!this.m_spectrometerControllers.TryGetValue(index, out controller))
				return;
			if (controller != null)
				controller.DeinitializeController();
			controller = null;
			this.m_spectrometerControllers.Remove(index);
		}

		public void DeinitializeAll()
		{
			// Keys are copied to a list first, because Deinitialize removes entries, and removing
			// from the dictionary while enumerating its live key collection would throw.
			this.m_spectrometerControllers.Keys.ToList().ForEach(key => this.Deinitialize(key));
		}

		/// <summary>
		/// Unlike Deinitialize, this leaves the entry registered after its task is killed.
		/// </summary>
		public void KillTask(int index)
		{
			SpectrometerController controller = null;
			if (!this.m_spectrometerControllers.TryGetValue(index, out controller) || controller == null)
				return;
			controller.KillTask();
		}

		public void KillTasksAll()
		{
			this.m_spectrometerControllers.Keys.ToList().ForEach(key => this.KillTask(key));
		}
	}
}
