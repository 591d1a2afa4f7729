/*
 * Holds one set of directory connection settings: server, database, table name, several text
 * fields, on/off flags, a mode and a timeout, each behind a getter and setter. Every setter except
 * SetCustomValue also sets the flag that IsValid reports back to true. Clone gives an independent
 * copy, so one settings object can serve as a template for others.
 */
namespace CertStore {
using System;
using nsoftware.InSP;

/// <summary>
/// Bool and int fields are held as plain values. Each text setting lives in a TextBuilder of its
/// own, which Clone replaces so that copies share none of them.
/// </summary>
internal sealed class DirectorySettings : ICloneable
{
	private bool valid;
	private bool enabled;
	private bool secure;
	private bool cached;
	private bool visible;
	private bool debug;
	private int mode;
	private int timeout;
	private TextBuilder description = new TextBuilder();
	private TextBuilder tableName = new TextBuilder();
	private TextBuilder database = new TextBuilder();
	private TextBuilder server = new TextBuilder();
	private TextBuilder comment = new TextBuilder();
	private TextBuilder customValue = new TextBuilder();
	private TextBuilder extra = new TextBuilder();
    
	/// <summary>
	/// Defaults shared by every constructor: IsValid and IsVisible report true, the other flags
	/// false, and mode and timeout 0. String fields not passed in stay in the state a new
	/// TextBuilder starts with.
	/// </summary>
	public DirectorySettings()
	{
		valid = true;
		enabled = false;
		mode = 0;
		secure = false;
		cached = false;
		visible = true;
		debug = false;
		timeout = 0;
	}
    
	/// <summary>
	/// The overloads differ only in which of server, database, table name and secure they take. The
	/// secure overloads store the caller's flag in place of the false default.
	/// </summary>
	public DirectorySettings(string server, string database)
	{
		valid = true;
		this.server.SetText(server);
		this.database.SetText(database);
		enabled = false;
		mode = 0;
		secure = false;
		cached = false;
		visible = true;
		debug = false;
		timeout = 0;
	}
    
	public DirectorySettings(string server, string database, string tableName)
	{
		valid = true;
		this.server.SetText(server);
		this.database.SetText(database);
		this.tableName.SetText(tableName);
		enabled = false;
		mode = 0;
		secure = false;
		cached = false;
		visible = true;
		debug = false;
		timeout = 0;
	}
    
	public DirectorySettings(string server, string database, bool secure)
	{
		valid = true;
		this.server.SetText(server);
		this.database.SetText(database);
		this.secure = secure;
		enabled = false;
		mode = 0;
		cached = false;
		visible = true;
		debug = false;
		timeout = 0;
	}
    
	public DirectorySettings(string server, string database, string tableName, bool secure)
	{
		valid = true;
		this.server.SetText(server);
		this.database.SetText(database);
		this.tableName.SetText(tableName);
		this.secure = secure;
		enabled = false;
		mode = 0;
		cached = false;
		visible = true;
		debug = false;
		timeout = 0;
	}
	
	/// <summary>
	/// Reports the flag each setter updates. It is true after construction and stays so until
	/// SetCustomValue changes it.
	/// </summary>
	public bool IsValid()
	{
		return valid;
	}
	
	public string GetDescription()
	{
		return this.description.GetText();
	}

	public string GetTableName()
	{
		return this.tableName.GetText();
	}

	public string GetDatabase()
	{
		return this.database.GetText();
	}

	public bool IsEnabled()
	{
		return enabled;
	}

	public int GetMode()
	{
		return mode;
	}

	public string GetServer()
	{
		return this.server.GetText();
	}

	public bool IsSecure()
	{
		return secure;
	}

	public string GetCustomValue()
	{
		return this.customValue.GetText();
	}

	public bool IsCached()
	{
		return cached;
	}

	public bool IsVisible()
	{
		return visible;
	}

	public bool IsDebug()
	{
		return debug;
	}

	public int GetTimeout()
	{
		return timeout;
	}

	public void SetDescription(string value)
	{
		valid = true;
		this.description.SetText(value);
	}

	public void SetTableName(string value)
	{
		valid = true;
		this.tableName.SetText(value);
	}

	public void SetDatabase(string value)
	{
		valid = true;
		this.database.SetText(value);
	}

	public void SetEnabled(bool value)
	{
		valid = true;
		enabled = value;
	}

	public void SetMode(int value)
	{
		valid = true;
		mode = value;
	}

	public void SetServer(string value)
	{
		valid = true;
		this.server.SetText(value);
	}

	public void SetSecure(bool value)
	{
		valid = true;
		secure = value;
	}

	public void SetCustomValue(string value)
	{
		valid = this.GetStringLength(value) == 0;
		this.customValue.SetText(value);
	}

	public void SetCached(bool value)
	{
		valid = true;
		cached = value;
	}

	public void SetVisible(bool value)
	{
		valid = true;
		visible = value;
	}

	public void SetDebug(bool value)
	{
		valid = true;
		debug = value;
	}

	public void SetTimeout(int value)
	{
		valid = true;
		timeout = value;
	}

	/// <summary>
	/// Reads value.Length directly, so the argument must not be null.
	/// </summary>
	public int GetStringLength(string value)
	{
		return value.Length;
	}

	/// <summary>
	/// The copy has TextBuilder instances of its own, so changing a string setting on one copy
	/// leaves the other as it is.
	/// </summary>
	public object Clone()
	{
		// MemberwiseClone copies the bool and int fields outright but leaves the copy pointing at
		// this object's TextBuilders. The assignments below swap in copies of each one.
		DirectorySettings copy = (DirectorySettings)MemberwiseClone();
		copy.description = description.Copy();
		copy.tableName = tableName.Copy();
		copy.database = database.Copy();
		copy.server = server.Copy();
		copy.comment = comment.Copy();
		copy.customValue = customValue.Copy();
		copy.extra = extra.Copy();
		return copy;
	}
}
}
