/*
 * Collects a phase type, settings and skip flags through chained calls and turns them into a
 * DefaultProtocolPhase with a freshly generated id.
 */
using System;
using System.Collections.Generic;

namespace CYMENIA.Common.Data.Protocols.Default
{
    public class DefaultProtocolPhaseBuilder
    {
	    private ProtocolPhaseType _type;
	    private List<IProtocolSetting> _settings;
	    private bool _skippable;
	    private bool _stepsSkippable;
	    
	    public DefaultProtocolPhaseBuilder()
	    {
		    _settings = new List<IProtocolSetting>();
		    _skippable = false;
		    _stepsSkippable = false;
	    }

	    public DefaultProtocolPhaseBuilder Type(ProtocolPhaseType type)
	    {
		    _type = type;
		    return this;
	    }
	    
	    public DefaultProtocolPhaseBuilder Setting(IProtocolSetting setting)
	    {
		    _settings.Add(setting);
		    return this;
	    }

	    /// <summary>
	    /// Lets a chain add a setting conditionally; the caller still evaluates the setting
	    /// argument even when enabled is false.
	    /// </summary>
	    public DefaultProtocolPhaseBuilder OptionalSetting(bool enabled, IProtocolSetting setting)
	    {
		    if (enabled) {
			    _settings.Add(setting);
		    }		    
		    return this;
	    }

	    public DefaultProtocolPhaseBuilder CanSkipPhase(bool skip)
	    {
		    _skippable = skip;
		    return this;
	    }
	    
	    public DefaultProtocolPhaseBuilder CanSkipSteps(bool skip)
	    {
		    _stepsSkippable = skip;
		    return this;
	    }

	    /// <summary>
	    /// Each call makes a new 32-character hex id from a Guid, so two phases created from one
	    /// builder differ in Id while sharing the same setting objects.
	    /// </summary>
	    public IProtocolPhase Create()
	    {
		    return new DefaultProtocolPhase(
			    Guid.NewGuid().ToString("n"), 
			    _type, _settings, 
			    _skippable,
			    _stepsSkippable);
	    }
    }
}
