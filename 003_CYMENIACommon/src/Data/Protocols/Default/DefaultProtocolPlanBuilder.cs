/*
 * Collects the plan type, subtype, intensity type, phases and meta fields through chained calls
 * and passes them to a new DefaultProtocolPlan. Intensity type starts as Wattage and subtype as
 * None; Type keeps the enum's default value if it is never set.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.Common.Data.Protocols.Default
{
    public class DefaultProtocolPlanBuilder
    {
	    private ProtocolPlanType _type;
	    private List<IProtocolPhase> _phases;
	    private List<IProtocolMetaField> _fields;
	    private ProtocolIntensityType _intensityType;
	    private ProtocolPlanSubType _subtype;
	    
	    public DefaultProtocolPlanBuilder()
	    {
		    _phases = new List<IProtocolPhase>();
		    _fields = new List<IProtocolMetaField>();
		    _intensityType = ProtocolIntensityType.Wattage;
		    _subtype = ProtocolPlanSubType.None;
	    }
	    
	    /// <summary>
	    /// Phases are kept in call order, which becomes the plan's phase order that FindNextPhase
	    /// walks.
	    /// </summary>
	    public DefaultProtocolPlanBuilder Add(IProtocolPhase phase)
	    {
		    _phases.Add(phase);
		    return this;
	    }

	    public DefaultProtocolPlanBuilder Type(ProtocolPlanType type)
	    {
		    _type = type;
		    return this;
	    }
	    
	    public DefaultProtocolPlanBuilder SubType(ProtocolPlanSubType value)
	    {
		    _subtype = value;
		    return this;
	    }
	    
	    public DefaultProtocolPlanBuilder IntensityType(ProtocolIntensityType type)
	    {
		    _intensityType = type;
		    return this;
	    }
	    
	    public DefaultProtocolPlanBuilder Add(IProtocolMetaField field)
	    {
		    _fields.Add(field);
		    return this;
	    }

	    /// <summary>
	    /// Name and description are not passed, so created plans start with empty strings; the plan
	    /// copies both lists.
	    /// </summary>
	    public IProtocolPlan Create() {
		    return new DefaultProtocolPlan(_type, _subtype, _intensityType, _phases, _fields);
	    }
    }
}
