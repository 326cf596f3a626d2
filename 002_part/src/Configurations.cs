/*
 * Four configurations valued 0 to 3; System supplies the Serializable attribute used on the enum.
 */
using System;

[Serializable]
public enum Configurations {
	DEVELOPMENT,DEV_BACKUP,STAGING, PRODUCTION 
}
