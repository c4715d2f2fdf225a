// Stand-in for the native CamLoad library: the unmanaged std / ServiceCall blocks and the
// NativeModule functions that the GARTARO.CamLoad wrapper uses through pointers.
using System;
using System.Runtime.InteropServices;

namespace std
{
	/// <summary>A native UTF-16 string: Data holds Length characters.</summary>
	public unsafe struct WideString
	{
		public char* Data;
		public int Length;
	}

	/// <summary>The ordered string parameters of a service action (inputs and outputs alike).</summary>
	public unsafe struct ActionParams
	{
		public WideString** Items;
		public int Count;
	}

	/// <summary>Which service action to call on which device; Error is set when the call fails.</summary>
	public unsafe struct TypedParams
	{
		public uint DeviceId;
		public int ServiceType;
		public ushort ActionId;
		public WideString* Error;
	}
}

namespace ServiceCall
{
	/// <summary>The typed call parameters; it starts with its std.TypedParams view.</summary>
	public struct TypeSafeParams
	{
		public std.TypedParams Params;
	}
}

public static unsafe class NativeModule
{
	public static void* New(int size)
	{
		void* block = (void*)Marshal.AllocHGlobal(size);
		for (int i = 0; i < size; i++)
		{
			((byte*)block)[i] = 0;
		}
		return block;
	}

	public static void Delete(void* block)
	{
		Marshal.FreeHGlobal((IntPtr)block);
	}

	public static std.WideString* NewWideString(string value)
	{
		std.WideString* result = (std.WideString*)New(sizeof(std.WideString));
		SetWideString(result, value);
		return result;
	}

	public static void SetWideString(std.WideString* target, string value)
	{
		if (target->Data != null)
		{
			Delete(target->Data);
		}
		value = value ?? string.Empty;
		target->Data = (char*)New((value.Length + 1) * sizeof(char));
		for (int i = 0; i < value.Length; i++)
		{
			target->Data[i] = value[i];
		}
		target->Length = value.Length;
	}

	public static void DeleteWideString(std.WideString* value)
	{
		if (value != null)
		{
			Delete(value->Data);
			Delete(value);
		}
	}

	public static std.ActionParams* CreateActionParams()
	{
		return (std.ActionParams*)New(sizeof(std.ActionParams));
	}

	/// <summary>Appends a parameter holding value and returns it, so an output can be read after the call.</summary>
	public static std.WideString* AddActionParam(std.ActionParams* actionParams, string value)
	{
		std.WideString** items = (std.WideString**)New((actionParams->Count + 1) * sizeof(std.WideString*));
		for (int i = 0; i < actionParams->Count; i++)
		{
			items[i] = actionParams->Items[i];
		}
		if (actionParams->Items != null)
		{
			Delete(actionParams->Items);
		}
		actionParams->Items = items;
		return items[actionParams->Count++] = NewWideString(value);
	}

	public static string GetActionParam(std.ActionParams* actionParams, int index)
	{
		if (index >= actionParams->Count)
		{
			throw new NativeCamLoadException("Service action parameter " + index + " is missing");
		}
		std.WideString* value = actionParams->Items[index];
		return new string(value->Data, 0, value->Length);
	}

	/// <summary>Frees the contents of the block, not the block itself.</summary>
	public static void DestroyActionParams(std.ActionParams* actionParams)
	{
		for (int i = 0; i < actionParams->Count; i++)
		{
			DeleteWideString(actionParams->Items[i]);
		}
		if (actionParams->Items != null)
		{
			Delete(actionParams->Items);
		}
		actionParams->Items = null;
		actionParams->Count = 0;
	}

	public static ServiceCall.TypeSafeParams* CreateTypeSafeParams(uint deviceId, int serviceType, ushort actionId)
	{
		ServiceCall.TypeSafeParams* result = (ServiceCall.TypeSafeParams*)New(sizeof(ServiceCall.TypeSafeParams));
		result->Params.DeviceId = deviceId;
		result->Params.ServiceType = serviceType;
		result->Params.ActionId = actionId;
		return result;
	}

	/// <summary>Frees the contents of the block, not the block itself.</summary>
	public static void DestroyTypedParams(std.TypedParams* typedParams)
	{
		DeleteWideString(typedParams->Error);
		typedParams->Error = null;
	}

	/// <summary>Module clean-up: closes every library still open.</summary>
	public static void Uninitialize()
	{
		CamLoadNative.CamLoadLibrary.CloseAll();
	}
}

/// <summary>An error reported by the native library.</summary>
public class NativeCamLoadException : Exception
{
	public NativeCamLoadException(string message) : base(message)
	{
	}
}
