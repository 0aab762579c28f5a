/// <summary>
/// A user record that stores each value as a string. Each To-prefixed property parses its string or
/// writes a new value back as text, so a non-numeric string makes the getter throw.
/// </summary>
public class SaveUserData {
	public string nickname = "my";
	public string Top_Rank = "0";
	public string Cur_Rank = "0";
	public string Cur_Distance = "0";
	public string Top_Distane = "0";

	public int ToTop_Rank{
		get{ return int.Parse(Top_Rank);}
		set{ Top_Rank = value.ToString ();}
	}

	public int ToCur_Rank{
		get{ return int.Parse(Cur_Rank);}
		set{ Cur_Rank = value.ToString ();}
	}

	public float ToCurDistance{
		get{ return float.Parse(Cur_Distance);}
		set{ Cur_Distance = value.ToString ();}
	}

	public float ToTopDistance{
		get{ return float.Parse(Top_Distane);}
		set{ Top_Distane = value.ToString ();}
	}
}
