/*
 * Describes a named change, its value and its operation, with enum views parsed from the two
 * strings.
 */
using System;

public class ModifyRequest {
	
	public string name;
	
	private MODIFY_VALUE_TYPE _valueType;
	public MODIFY_VALUE_TYPE valueType{
		get { 
			// Each read re-parses name and replaces any value assigned through the setter;
			// Enum.Parse throws on null or unmatched text.
			_valueType = (MODIFY_VALUE_TYPE)Enum.Parse(typeof(MODIFY_VALUE_TYPE), name);
			return _valueType; }
		set { _valueType = value; }
	}

	public object value;
		
	public string operation;
	
	public MODIFY_TYPE _type;
	public MODIFY_TYPE type {
		get { 
			_type = (MODIFY_TYPE)Enum.Parse(typeof(MODIFY_TYPE), operation);
			return _type; }
		set { _type = value; }
	}
}
