/*
 * Filters a train's modules, deployed modules, energy producers and energy consumers down to those
 * whose item belongs to one module category, and caches those lists along with their totals. Each
 * public property refreshes its cache before it returns. A cache is rebuilt only when the matching
 * version counter on the core or runtime differs from the one recorded at the last rebuild, so
 * repeated reads between changes cost only a comparison. The two live values, current production
 * and the deploying flag, are recomputed at most once per rendered frame.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class TrainModuleGroup
{
	private TrainRuntime m_runtime;
	private TrainCore m_core;
	private ItemDefinition[] m_categoryItems;
	/// <summary>
	/// The list behind this reader is cleared and refilled in place by each rebuild.
	/// </summary>
	public ListReader<PackableModule> Modules
	{
		get
		{
			UpdateModules();
			return m_modules;
		}
	}
	public ListReader<PackableModule> DeployedModules
	{
		get
		{
			UpdateDeployed();
			return m_deployed;
		}
	}
	public ListReader<PowerPlant> Producers
	{
		get
		{
			UpdateProducers();
			return m_producers;
		}
	}
	public ListReader<EnergyConsumer> Consumers
	{
		get
		{
			UpdateConsumers();
			return m_consumers;
		}
	}
	public float NominalEnergyProduction
	{
		get
		{
			UpdateProducers();
			return m_nominalProduction;
		}
	}
	public float NominalEnergyConsumption
	{
		get
		{
			UpdateConsumers();
			return m_nominalConsumption;
		}
	}
	/// <summary>
	/// Sums the live output of this category's producers. The frame stamp means a second read in
	/// the same frame returns the stored sum, even if a producer's output changed since the first
	/// read.
	/// </summary>
	public float CurrentEnergyProduction
	{
		get
		{
			if(Time.frameCount != m_currentProductionFrame)
			{
				m_currentProductionFrame = Time.frameCount;
				m_currentProduction = 0f;
				foreach(PowerPlant plant in Producers)
				{
					m_currentProduction += plant.CurrentProductionPerSecond;
				}
			}
			return m_currentProduction;
		}
	}
	/// <summary>
	/// True while any module of the category is opening or closing. The scan stops at the first
	/// such module, and the result is held for the rest of the frame.
	/// </summary>
	public bool IsDeploying
	{
		get
		{
			if(Time.frameCount != m_isDeployingFrame)
			{
				m_isDeployingFrame = Time.frameCount;
				m_isDeploying = false;
				foreach(PackableModule module in Modules)
				{
					if(module.CurrentState == PackableState.Opening || module.CurrentState == PackableState.Closing)
					{
						m_isDeploying = true;
						break;
					}
				}
			}
			return m_isDeploying;
		}
	}
	/// <summary>
	/// Total core slots used by the category's deployed modules, summed from CoreSlotCount during
	/// the deployed rebuild; for example, two deployed modules using 2 and 3 slots give 5.
	/// </summary>
	public int CoreSlots
	{
		get
		{
			UpdateDeployed();
			return m_deployedSlots;
		}
	}
	private List<PackableModule> m_modules = new List<PackableModule>();
	private List<PowerPlant> m_producers = new List<PowerPlant>();
	private List<PackableModule> m_deployed = new List<PackableModule>();
	private List<EnergyConsumer> m_consumers = new List<EnergyConsumer>();
	/// <summary>
	/// Starting at -1 forces a rebuild on the first read, unless the source counter is itself -1.
	/// </summary>
	private int m_modulesVersion = -1;
	private int m_producersVersion = -1;
	private int m_consumersVersion = -1;
	private int m_deployedVersion = -1;
	private int m_deployedSlots;
	private float m_currentProduction;
	private int m_currentProductionFrame;
	private float m_nominalProduction;
	private float m_nominalConsumption;
	private bool m_isDeploying;
	private int m_isDeployingFrame;
	public TrainModuleGroup(TrainRuntime runtime, TrainCore core, ModuleCategory category)
	{
		m_runtime = runtime;
		m_core = core;
		// Only the category's item array is kept; every later membership test compares an item
		// against it.
		m_categoryItems = category.Modules;
	}
	/// <summary>
	/// Rebuilds only when the core's module version has moved. The version is recorded after the
	/// refill, so each change triggers a single rebuild.
	/// </summary>
	private void UpdateModules()
	{
		if(m_modulesVersion != m_core.ModulesVersion)
		{
			m_modules.Clear();
			foreach(PackableModule module in m_core.Modules)
			{
				if(ArrayHelper.Contains(m_categoryItems, module.Module.Item))
				{
					m_modules.Add(module);
				}
			}
			m_modulesVersion = m_core.ModulesVersion;
		}
	}
	private void UpdateDeployed()
	{
		if(m_deployedVersion != m_core.DeployedModulesVersion)
		{
			m_deployedSlots = 0;
			m_deployed.Clear();
			foreach(PackableModule module in m_core.DeployedModules)
			{
				if(ArrayHelper.Contains(m_categoryItems, module.Module.Item))
				{
					m_deployedSlots += module.CoreSlotCount;
					m_deployed.Add(module);
				}
			}
			m_deployedVersion = m_core.DeployedModulesVersion;
		}
	}
	/// <summary>
	/// Nominal production is summed while the list is rebuilt: two matching plants at 4 and 6
	/// energy per second give 10, whatever their current output.
	/// </summary>
	private void UpdateProducers()
	{
		if(m_producersVersion != m_runtime.ProducersVersion)
		{
			m_nominalProduction = 0f;
			m_producers.Clear();
			foreach(PowerPlant producer in m_runtime.EnergyProducers)
			{
				if(ArrayHelper.Contains(m_categoryItems, producer.Item))
				{
					m_nominalProduction += producer.EnergyPerSecond;
					m_producers.Add(producer);
				}
			}
			m_producersVersion = m_runtime.ProducersVersion;
		}
	}
	private void UpdateConsumers()
	{
		if(m_consumersVersion != m_runtime.ConsumersVersion)
		{
			m_nominalConsumption = 0f;
			m_consumers.Clear();
			foreach(EnergyConsumer consumer in m_runtime.EnergyConsumers)
			{
				if(ArrayHelper.Contains(m_categoryItems, consumer.Item))
				{
					m_nominalConsumption += consumer.EnergyPerSecond;
					m_consumers.Add(consumer);
				}
			}
			m_consumersVersion = m_runtime.ConsumersVersion;
		}
	}
}
