/*
 * Copies each public field value of one object onto the same-named public field of another through
 * reflection, then destroys the source. Awake publishes the component as the static Instance.
 */
using System.Reflection;
using UnityEngine;
using System;

public class StubScriptManager : MonoBehaviour {

	public static StubScriptManager Instance { get; private set; }

	void Awake() {
		Instance = this;
	}

	public void ExtractValues( object giver, object receiver ) {
		Type type = giver.GetType();
		FieldInfo[] fields = type.GetFields();
		foreach ( FieldInfo fi in fields ) {
			AssignValues( receiver, fi.Name, fi.GetValue ( giver ) );
		}

		// destroy the dummy script
		Destroy( giver as UnityEngine.Object );
	}

	public void AssignValues( object receiver, string name, object objValue ) {
		// A name with no matching public field on the receiver is skipped.
		FieldInfo fi =  receiver.GetType().GetField( name );
		if ( fi != null )
		{
			if( fi.FieldType.IsEnum ) {
				// Enum targets are filled by parsing the value's text, so a name missing from the
				// target enum throws.
				fi.SetValue( receiver, Enum.Parse( fi.FieldType, objValue.ToString() ) );
			}
			else {
				fi.SetValue( receiver, objValue );
			}
		}
	}
}
