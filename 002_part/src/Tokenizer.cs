/*
 * Splits text into operator tokens and operands, and evaluates flat boolean expressions of TRUE,
 * FALSE, !, && and || without parentheses. evaluateBooleanStatement reduces a token list in three
 * passes, NOT, then AND, then OR, so AND binds tighter than OR. Malformed input is logged and
 * yields false. The category evaluator turns each operand into TRUE or FALSE by membership in a
 * category list, then reuses the same evaluator. List helpers and comma-separated type:quantity
 * parsing and validation follow.
 */
using System.Collections.Generic;
using System.Linq;


public static class Tokenizer {
	 
	public const string NOT = "!";
	public const string AND = "&&";
	public const string OR = "||";
	public const string TRUE = "TRUE";
	public const string FALSE = "FALSE";
	/// <summary>
	/// ANY and NONE are recognized only by the category evaluator, as always-true and always-false
	/// operands.
	/// </summary>
	public const string ANY = "ANY";
	public const string NONE = "NONE";
	
	public static List<string> BOOLEAN_STATEMENT_TOKENS = new List<string>(new string[] { NOT, AND, OR });
	
	public static List<string> BOOLEAN_CONSTANT_TOKENS = new List<string>(new string[] { TRUE, FALSE });
	
	/// <summary>
	/// Static initializers run in textual order, so this must stay below the two lists it joins or
	/// it would read null.
	/// </summary>
	public static List<string> ALL_BOOLEAN_TOKENS = BOOLEAN_STATEMENT_TOKENS.immutableConcat(BOOLEAN_CONSTANT_TOKENS);
	
	/// <summary>
	/// Scans left to right. At each position the first listed token that prefixes the remaining
	/// text becomes its own element; otherwise one character is appended to the current operand.
	/// With all boolean tokens, "TRUE &amp;&amp; !FALSE" becomes TRUE, &amp;&amp;, !, FALSE.
	/// Because this is plain prefix matching, a token inside an operand word also splits that word.
	/// </summary>
	public static List<string> Tokenize(string str, List<string> tokens, bool trim = true) {
		// Starts with one empty element, so empty input returns a single empty string.
		List<string> output = new List<string>(new string[] { string.Empty });
		
		while (str.Length > 0) {
			bool foundToken = false;
			
			foreach (string token in tokens) {
				if (str.StartsWith(token)) {
					foundToken = true;
					
					// An operand that is empty, or whitespace only when trimming, is overwritten
					// by the token instead of being kept as an element.
					if ((trim ? output[output.Count - 1].Trim() : output[output.Count - 1]).Length > 0) {
						output.Add(token);
					} else {
						output[output.Count - 1] = token;
					}
	
					str = str.Substring(token.Length);
					 
					// A new empty operand is opened only if text remains, so input ending in a
					// token has no trailing empty element.
					if (str.Length > 0) {
						output.Add(string.Empty);
					}
	
					break;
				}
			}
			
			if (!foundToken) {
				output[output.Count - 1] += str[0];
				str = str.Substring(1);
			}
		}
		
		// Trimming happens once at the end; inner spaces survive, so "a b" stays one element.
		if (trim) {
			for (int i = 0; i < output.Count; i++) {
				output[i] = output[i].Trim();
			}
		}
		
		return output;
	}
	
	// Turns a string into a tokenized form for boolean statement evaluation
	// Basically this just breaks it down and performs some basic trimming on it
	public static List<string> tokenizeStatementForBooleanEvaluation(string statement) {
		return Tokenize(statement, ALL_BOOLEAN_TOKENS);
	}
	
	
	
	// Simplified method signature because no one has static type can remeber how to type a list declaration out
	public static bool evaluateBooleanStatement(string statement) {
		return evaluateBooleanStatement(tokenizeStatementForBooleanEvaluation(statement));
	}
	
	public static bool evaluateBooleanStatement(List<string> inputTokenizedStatement) {
		// Works on a copy so the caller's list is untouched while the passes below shrink it in
		// place.
		List<string> tokenizedStatement = inputTokenizedStatement.ShallowCopy();

		for (int i = 0; i < tokenizedStatement.Count; i++) {
			if (tokenizedStatement[i] == NOT) {
				// Each ! must be directly followed by a constant, so stacked negations such as ! !
				// TRUE are rejected.
				if (i == tokenizedStatement.Count - 1) {
					UnityEngine.Debug.LogError("Illegal boolean statement: " + inputTokenizedStatement.explode(string.Empty) + ", ends with " + NOT + " (NOT)");
					return false;
				}
				
				if (!BOOLEAN_CONSTANT_TOKENS.Contains(tokenizedStatement[i + 1])) {
					UnityEngine.Debug.LogError("Illegal boolean statement: " + inputTokenizedStatement.explode(string.Empty) + ", " + NOT + " followed by something other than a boolean constant (" + TRUE + ", " + FALSE +")");
					return false;
				}
				
				if (tokenizedStatement[i + 1] == TRUE) {
					tokenizedStatement[i] = FALSE;
				} else {
					tokenizedStatement[i] = TRUE;
				}
				
				// The ! slot now holds the negated value and its operand is removed, so the loop
				// continues with the token after it.
				tokenizedStatement.RemoveAt(i + 1);
			}
		}
		
		// Each && folds its neighbours into the left slot and removes itself and the right
		// operand; stepping i back rechecks the shifted position. For example, TRUE && FALSE &&
		// TRUE becomes FALSE && TRUE, then FALSE.
		for (int i = 0; i < tokenizedStatement.Count; i++) {
			if (tokenizedStatement[i] == AND) {
				if (i == 0) {
					UnityEngine.Debug.LogError("Illegal boolean statement: " + inputTokenizedStatement.explode(string.Empty) + ", starts with " + AND + " (AND)");
					return false;
				}
				
				if (i == tokenizedStatement.Count - 1) {
					UnityEngine.Debug.LogError("Illegal boolean statement: " + inputTokenizedStatement.explode(string.Empty) + ", ends with " + AND + " (AND)");
					return false;
				}
				
				if (!BOOLEAN_CONSTANT_TOKENS.Contains(tokenizedStatement[i - 1])) {
					UnityEngine.Debug.LogError("Illegal boolean statement: " + inputTokenizedStatement.explode(string.Empty) + ", " + AND +" preceeded by something other then a boolean constant (" + TRUE + ", " + FALSE +")");
					return false;
				}
				
				if (!BOOLEAN_CONSTANT_TOKENS.Contains(tokenizedStatement[i + 1])) {
					UnityEngine.Debug.LogError("Illegal boolean statement: " + inputTokenizedStatement.explode(string.Empty) + ", " + AND + " followed by something other then a boolean constant (" + TRUE + ", " + FALSE +")");
					return false;
				}
				
				bool prev = tokenizedStatement[i - 1] == TRUE;
				bool next = tokenizedStatement[i + 1] == TRUE;
				
				if (prev && next) {
					tokenizedStatement[i - 1] = TRUE;
				} else {
					tokenizedStatement[i - 1] = FALSE;
				}
				
				tokenizedStatement.RemoveAt(i);
				tokenizedStatement.RemoveAt(i);
				i--;
			}
		}
		
		// OR runs only after every AND has folded, so TRUE || FALSE && FALSE reduces to TRUE ||
		// FALSE and then TRUE.
		for (int i = 0; i < tokenizedStatement.Count; i++) {
			if (tokenizedStatement[i] == OR) {
				if (i == 0) {
					UnityEngine.Debug.LogError("Illegal boolean statement: " + inputTokenizedStatement.explode(string.Empty) + ", starts with " + OR + " (OR)");
					return false;
				}
				
				if (i == tokenizedStatement.Count - 1) {
					UnityEngine.Debug.LogError("Illegal boolean statement: " + inputTokenizedStatement.explode(string.Empty) + ", ends with " + OR + " (OR)");
					return false;
				}
				
				if (!BOOLEAN_CONSTANT_TOKENS.Contains(tokenizedStatement[i - 1])) {
					UnityEngine.Debug.LogError("Illegal boolean statement: " + inputTokenizedStatement.explode(string.Empty) + ", " + OR +" preceeded by something other then a boolean constant (" + TRUE + ", " + FALSE +")");
					return false;
				}
				
				if (!BOOLEAN_CONSTANT_TOKENS.Contains(tokenizedStatement[i + 1])) {
					UnityEngine.Debug.LogError("Illegal boolean statement: " + inputTokenizedStatement.explode(string.Empty) + ", " + OR + " followed by something other then a boolean constant (" + TRUE + ", " + FALSE +")");
					return false;
				}
				
				bool prev = tokenizedStatement[i - 1] == TRUE;
				bool next = tokenizedStatement[i + 1] == TRUE;
				
				if (prev || next) {
					tokenizedStatement[i - 1] = TRUE;
				} else {
					tokenizedStatement[i - 1] = FALSE;
				}
				
				tokenizedStatement.RemoveAt(i);
				tokenizedStatement.RemoveAt(i);
				i--;
			}
		}
		
		// A valid statement leaves exactly one constant; adjacent constants without an operator,
		// like TRUE FALSE, leave two and fail.
		if (tokenizedStatement.Count <= 0) {
			UnityEngine.Debug.LogError("Illegal boolean statement: " + inputTokenizedStatement.explode(string.Empty) + ", 0 tokens left after parsing");
			return false;
		}
		
		if (tokenizedStatement.Count > 1) {
			UnityEngine.Debug.LogError("Illegal boolean statement: " + inputTokenizedStatement.explode(string.Empty) + ", more than 1 token left after parsing");
			return false;
		}
		
		// A lone operand that is not a constant, including the single empty element from empty
		// input, ends here as an error.
		if (!BOOLEAN_CONSTANT_TOKENS.Contains(tokenizedStatement[0])) {
			UnityEngine.Debug.LogError("Illegal boolean statement: " + inputTokenizedStatement.explode(string.Empty) + ", last remaining token isn't a boolean constant (" + TRUE + ", " + FALSE +")");
			return false;
		}
		
		return tokenizedStatement[0] == TRUE;
	}
	
	
	/*
	 * Method Documentation
	 * 
	 * List<string> tokenizeStatementForCategoryBooleanEvaluator(string inputStatement);
	 * 	-	Turns a string into a tokenized form for boolean statement evaluation, slightly different then the boolean tokenizer for reasons
	 * 
	 * bool evaluateCategoryBooleanStatement(string inputStatement, string matchingCategories);
	 * bool evaluateCategoryBooleanStatement(string inputStatement, List<string> matchingCategories);
	 * bool evaluateCategoryBooleanStatement(List<string> inputStatement, string matchingCategories);
	 * bool evaluateCategoryBooleanStatement(List<string> inputStatement, List<string> matchingCategories);
	 * 	-	All versions of this method, the matchingCateogries can be a string, comma seperated string, or a list of strings
	 * 
	 * */
	
	// Turns a string into a tokenized form for boolean statement evaluation, slightly different then the boolean tokenizer for reasons
	public static List<string> tokenizeStatementForCategoryBooleanEvaluator(string inputStatement) {
		// Only !, && and || split the text, so operands containing TRUE or FALSE stay whole
		// category names.
		return Tokenize(inputStatement, BOOLEAN_STATEMENT_TOKENS);
	}

	
	public static bool evaluateCategoryBooleanStatement(string inputStatement, string matchingCategories) {
		// Split results are not trimmed, so with "a, b" the second category is " b" and will not
		// match the trimmed operand b.
		return evaluateCategoryBooleanStatement(inputStatement, new List<string>(matchingCategories.Split(',')));
	}
	
	public static bool evaluateCategoryBooleanStatement(List<string> inputStatement, string matchingCategories) {
		return evaluateCategoryBooleanStatement(inputStatement, new List<string>(matchingCategories.Split(',')));
	}
	
	public static bool evaluateCategoryBooleanStatement(string inputStatement, List<string> matchingCategories) {
		return evaluateCategoryBooleanStatement(tokenizeStatementForCategoryBooleanEvaluator(inputStatement), matchingCategories);
	}
	
	public static bool evaluateCategoryBooleanStatement(List<string> inputStatement, List<string> matchingCategories) {
		// Replaces each operand with a constant and evaluates the rewritten list. With statement
		// combat && !NONE and categories combat,magic, the list becomes TRUE, &&, !, FALSE, which
		// evaluates to TRUE.
		List<string> tokenizedStatementForBooleanEvaluation = inputStatement.ShallowCopy();

		for (int i = 0; i < tokenizedStatementForBooleanEvaluation.Count; i++) {
			if (BOOLEAN_STATEMENT_TOKENS.Contains(inputStatement[i])) {
				continue;
			}
			
			// ANY and NONE are checked before the category lookup; any other operand becomes TRUE
			// only on an exact, case-sensitive match.
			if (tokenizedStatementForBooleanEvaluation[i] == ANY) {
				tokenizedStatementForBooleanEvaluation[i] = TRUE;
			} else if (tokenizedStatementForBooleanEvaluation[i] == NONE) {
				tokenizedStatementForBooleanEvaluation[i] = FALSE;
			} else if (matchingCategories.Contains(tokenizedStatementForBooleanEvaluation[i])) {
				tokenizedStatementForBooleanEvaluation[i] = TRUE;
			} else {
				tokenizedStatementForBooleanEvaluation[i] = FALSE;
			}
		}
		
		return evaluateBooleanStatement(tokenizedStatementForBooleanEvaluation);
	}
	
	
	public static List<T> ShallowCopy<T>(this List<T> a) {
		return new List<T>(a);
	}
	
	public static List<T> immutableConcat<T>(this List<T> a, List<T> b) {
		// Builds a new list of a's items followed by b's, sized up front, leaving both inputs
		// unchanged.
		List<T> output = new List<T>(a.Count + b.Count);
		
		for (int i = 0; i < a.Count; i++) {
			output.Add(a[i]);
		}
		
		for (int i = 0; i < b.Count; i++) {
			output.Add(b[i]);
		}
		
		return output;
	}
	
	public static List<T> immutableAdd<T>(this List<T> a, T b) {
		List<T> output = a.ShallowCopy();
		
		output.Add(b);
		
		return output;
	}
	
	/// <summary>
	/// Joins each element's ToString with the divider; an empty list gives an empty string.
	/// </summary>
	public static string explode<T> (this List<T> contents, string divider = "") {
		if (contents.Count <= 0) {
			return string.Empty;
		}
		
		string output = contents[0].ToString();
		
		for (int i = 1; i < contents.Count; i++) {
			output += divider + contents[i].ToString();
		}
		
		return output;
	}
	
	/// <summary>
	/// Parses entries like wood:3,stone:1.5 into wood → 3 and stone → 1.5. Entries with no colon or
	/// an unparsable number are logged and skipped, so empty input returns an empty dictionary
	/// after one error.
	/// </summary>
	public static Dictionary<string, float> breakDownQuantityList(string inputString) {
		Dictionary<string, float> results = new Dictionary<string, float>();
		
		string[] entries = inputString.Split(',');
		
		foreach (string entry in entries) {
			if (!entry.Contains(":")) {
				UnityEngine.Debug.LogError("Invalid quantity string: " + inputString + " entry doesn't contain a :");
			} else {
				// Only the first two colon-separated parts are used; text after a second colon is
				// ignored, and keys keep surrounding spaces.
				string[] keyValue = entry.Split(':');
				string type = keyValue[0];
				float quantity;
				
				if (!float.TryParse(keyValue[1], out quantity)) {
					UnityEngine.Debug.LogError("Invalid quantity string: " + inputString + " quantity isn't an int");
				} else {
					// Add throws ArgumentException if a type appears twice in the input.
					results.Add(type, quantity);
				}
			}
		}
		
		return results;
	}
	
	/// <summary>
	/// Parse errors are only logged here, so bad entries are dropped and the remaining ones can
	/// still validate as true.
	/// </summary>
	public static bool validateQuantityList(string inputList, List<string> validTypes) {
		return validateQuantityList(breakDownQuantityList(inputList), validTypes);
	}
	
	/// <summary>
	/// Checks every key instead of stopping at the first, logging each unknown type; an empty list
	/// counts as valid.
	/// </summary>
	public static bool validateQuantityList(Dictionary<string, float> inputList, List<string> validTypes) {
		bool isValid = true;
		
		foreach (string type in inputList.Keys) {
			if (!validTypes.Contains(type)) {
				UnityEngine.Debug.LogError("Invalid type: " + type + " contianed in input list: " + inputList.explode(":", ","));
				isValid = false;
			}
		}
		
		return isValid;
	}
	
	/// <summary>
	/// Appends key, separator, value and entry separator for each pair, then cuts the final entry
	/// separator; with ":" and ",", a single entry wood → 3 gives wood:3.
	/// </summary>
	public static string explode<T, U> (this Dictionary<T, U> inputDictionary, string keyValueSeparator, string entrySeparator) {
		string outputString = string.Empty;
		
		foreach (T key in inputDictionary.Keys) {
			outputString = outputString + key.ToString() + keyValueSeparator + inputDictionary[key].ToString() + entrySeparator;
		}
		
		// Guards the cut so that an empty dictionary with a non-empty separator returns an empty
		// string.
		if (outputString.Length >= entrySeparator.Length) {
			outputString = outputString.Substring(0, outputString.Length - entrySeparator.Length);
		}
		
		return outputString;
	}
}
