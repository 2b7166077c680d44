/*
 * Bridges managed Revit API objects to native pointers and tears down native proxies and handles.
 * Most methods are ManagedToNative converters that share one rule for null input, driven by a
 * ManagedToNativeParameter. The rest are release callbacks of three kinds:
 * destroy-then-optionally-free for proxy links, plain destroy forwards for handles, and empty
 * bodies. InitializeAStringFromText builds a string in storage tied to the caller's pointer and
 * undoes the allocation if construction throws. RegisterExitCallback hands RunExitCleanup to
 * _atexit_m, and LeaveCriticalBlock unlocks the critical section stored at the start of a block.
 * No fields are kept here, so no member depends on the state or call order of another.
 */
using System;
using System.Diagnostics.Contracts;
using System.Diagnostics.Tracing;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.PerformanceData;
using System.Diagnostics.SymbolStore;
using System.Reflection.Emit;
using System.Runtime;
using System.Runtime.Remoting;
using System.Runtime.Versioning;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Security.Principal;

using Autodesk.Revit;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Lighting;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.IFC;
using DB = global::Autodesk.Revit.DB;

internal partial class Module1
{
  internal static unsafe void* ReleaseProxyLinkOptionalDelete(NativeWeakTarget* target, uint flags)
  {
    // Teardown runs before any free, so the proxy-link part is destroyed while its storage is
    // still valid. The cast assumes NativeWeakTarget begins with the ProxyLink layout.
    DestroyProxyLink((ProxyLink*) target);
    // Only bit 0 of flags is tested and other bits are ignored. With flags 1 or 3 the storage is
    // freed; with 0 or 2 the object is destroyed but its memory stays with the caller.
    if ((flags & 1u) != 0u)
    {
      @delete(target);
    }
    // The same address is returned whether or not it was freed. After a free it is only a value
    // and must not be read through.
    return target;
  }

  internal static unsafe void ReleaseBfHandle(crs.bf* handle)
  {
    // The pointer is reinterpreted, not converted or checked, so handle must point to memory laid
    // out as DestroyBl expects. ReleaseAqHandle routes to the same destroy.
    DestroyBl((CppLayout24.bl*) handle);
  }

  /// <summary>
  /// The body is empty, so the handle is left untouched and any cleanup for it has to happen
  /// elsewhere.
  /// </summary>
  internal static unsafe void NoOpReleaseCe(crs.ce* handle)
  {
  }

  internal static unsafe void* ReleaseLevelInfoProxyLinkOptionalDelete(LevelInfoProxy* target, uint flags)
  {
    // Uses the same contract as ReleaseProxyLinkOptionalDelete. The cast assumes LevelInfoProxy
    // begins with the ProxyLink layout.
    DestroyProxyLink((ProxyLink*) target);
    // For example, flags 3 has bit 0 set, so the proxy is destroyed and then freed; flags 2 has
    // bit 0 clear, so it is only destroyed.
    if ((flags & 1u) != 0u)
    {
      @delete(target);
    }
    return target;
  }

  /// <summary>
  /// Same destroy-then-optionally-free contract. The cast to ProxyLink relies on ExporterIFCProxy
  /// beginning with the proxy-link layout.
  /// </summary>
  internal static unsafe void* ReleaseExporterIFCProxyLinkOptionalDelete(ExporterIFCProxy* target, uint flags)
  {
    DestroyProxyLink((ProxyLink*) target);
    if ((flags & 1u) != 0u)
    {
      @delete(target);
    }
    // As in the sibling release methods, the address is returned even after @delete, as a plain
    // value for the caller.
    return target;
  }

  internal static unsafe void ReleaseTreeNodeInfo(cf* info)
  {
    // This is a reinterpret cast with no check, so info must already point to the
    // TreeNodeAllocator.info layout that DestroyTreeNodeInfo expects.
    DestroyTreeNodeInfo((TreeNodeAllocator.info*) info);
  }

  /// <summary>
  /// Same destroy-then-optionally-free contract for ImporterIFCProxy. Bit 0 of flags decides whether
  /// the storage is released after teardown.
  /// </summary>
  internal static unsafe void* ReleaseImporterIFCProxyLinkOptionalDelete(ImporterIFCProxy* target, uint flags)
  {
    DestroyProxyLink((ProxyLink*) target);
    if ((flags & 1u) != 0u)
    {
      @delete(target);
    }
    // The returned pointer mirrors the other proxy releases, so callers can treat all four alike.
    return target;
  }

  /// <summary>
  /// Both size and memory are ignored. It fits a slot that needs an allocation callback when
  /// nothing should happen.
  /// </summary>
  internal static unsafe void NoOpAllocationCallback(ulong size, void* memory)
  {
  }

  internal static unsafe AString* InitializeAStringFromText(AString* pString, string text)
  {
    // @new is given pString and asks for 8 bytes tied to that caller-supplied location rather than
    // fresh unrelated memory. It may yield null, in which case construction is skipped.
    ATL.gq* storage = (ATL.gq*) @new(8UL, pString);
    // The flag turns true only once the try body finishes without throwing, which lets the finally
    // block tell success from an exception.
    bool constructed = false;
    try
    {
      if (storage != null)
      {
        // If ConstructAString throws, control reaches finally with constructed still false.
        ConstructAString(storage, text);
      }
      // This line is also reached when storage is null, so a null result from @new counts as
      // finished and is not undone.
      constructed = true;
    }
    finally
    {
      if (!constructed)
      {
        // On the undo path, the @delete overload that takes pString releases what @new handed out.
        // There is no catch, so the exception keeps propagating afterwards.
        @delete(storage, pString);
      }
    }
    // The caller's pointer is returned, not storage, so the caller goes on with the address it
    // passed in.
    return pString;
  }

  internal static unsafe void RegisterExitCallback()
  {
    // The address of the static RunExitCleanup is taken as a function pointer and handed to
    // _atexit_m for exit-time cleanup. Nothing is cleaned up at the time of this call.
    _atexit_m((delegate*<void>) &RunExitCleanup);
  }

  internal static unsafe void ConvertExtrusionCalculatorOptionsToNative(Autodesk.Revit.DB.IFC.IFCExtrusionCalculatorOptions managedObj, CanExportExtrusionInfo** nativeObj, ManagedToNativeParameter convParam)
  {
    // The converter follows one rule. A non-null object yields its native pointer. A null object
    // with no convParam leaves *nativeObj as it was. A null object with option kUseNULL writes
    // null. Any other null case throws.
    if (managedObj == null)
    {
      // convParam is tested for null before its Option is read, so a missing parameter object ends
      // quietly here instead of failing on the property access.
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsCanExportExtrusionInfo();
      return;
    }
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    // This is reached only for a null input whose convParam exists but whose option is not
    // kUseNULL. The FunctionId names this converter, and the exception carries convParam.ArgName
    // and convParam's text.
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPIIFC\\inc\\APICanExportExtrusionInfoTypeConverter.h", 85, "APICanExportExtrusionInfoTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertIfcDataToNative(Autodesk.Revit.DB.IFC.IFCData managedObj, EDMSelect** nativeObj, ManagedToNativeParameter convParam)
  {
    // For example, if managedObj is null and convParam.Option is kUseNULL, the first branch falls
    // through, the option matches, *nativeObj becomes null, and the method returns without
    // throwing.
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsEDMSelect();
      return;
    }
    // This option check runs only after managedObj has been found null and convParam non-null; a
    // non-null IFCData has already returned above.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPIIFC\\inc\\APIEDMSelectTypeConverter.h", 85, "APIEDMSelectTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ReleaseAqHandle(crs.aq* handle)
  {
    DestroyBl((CppLayout24.bl*) handle);
  }

  internal static unsafe void ReleaseBhHandle(crs.bh* handle)
  {
    // The bh and bj handles both route to DestroyBw through a reinterpret cast, so both must share
    // the bw layout.
    DestroyBw((CppLayout24.bw*) handle);
  }

  internal static unsafe void ReleaseBiHandle(crs.bi* handle)
  {
    // The bi and bk handles both route to DestroyBs, which requires the bs layout behind each
    // pointer.
    DestroyBs((CppLayout24.bs*) handle);
  }

  internal static unsafe void ReleaseBjHandle(crs.bj* handle)
  {
    DestroyBw((CppLayout24.bw*) handle);
  }

  internal static unsafe void ReleaseBkHandle(crs.bk* handle)
  {
    DestroyBs((CppLayout24.bs*) handle);
  }

  internal static unsafe void ConvertColorToNative(Autodesk.Revit.DB.Color managedObj, uint* nativeObj, ManagedToNativeParameter convParam)
  {
    // Unlike the pointer converters, this one writes a 4-byte color value instead of a pointer.
    // convParam is read whenever managedObj is null, so callers must pass one.
    if (managedObj != null)
    {
      *(int*) nativeObj = (int) managedObj.getAColor();
      return;
    }
    // With kUseNULL nothing is written, so *nativeObj keeps whatever the caller stored. The
    // pointer converters store null instead.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      return;
    }
    // Any option other than kUseNULL for a null color throws, with the FunctionId naming the color
    // converter.
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("d:\\sundial\\2015_px64\\source\\api\\revitapi\\typeconversion\\APITypeConverterHandwritten.h", 208, "APIAColorTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertElementToNative(Autodesk.Revit.DB.Element managedObj, Element** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsElement();
      // Returning right after the write means the kUseNULL check and the throw below are reached
      // only when the Element is null.
      return;
    }
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APIElementTypeConverter.h", 81, "APIElementTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertFaceToNative(Autodesk.Revit.DB.Face managedObj, GFace** nativeObj, ManagedToNativeParameter convParam)
  {
    // The comparison is made through the GeometryObject static type, so equality is resolved for
    // GeometryObject rather than for Face.
    if ((global::Autodesk.Revit.DB.GeometryObject) managedObj == (global::Autodesk.Revit.DB.GeometryObject) null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsConstGFace();
      return;
    }
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APIGFaceTypeConverter.h", 99, "APIGFaceTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertGeometryElementToNative(Autodesk.Revit.DB.GeometryElement managedObj, GRep** nativeObj, ManagedToNativeParameter convParam)
  {
    // This uses the same GeometryObject-typed null test as the face converter, applied to a
    // GeometryElement, whose native form is a GRep pointer.
    if ((global::Autodesk.Revit.DB.GeometryObject) managedObj == (global::Autodesk.Revit.DB.GeometryObject) null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsConstGRep();
      return;
    }
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APIGRepTypeConverter.h", 99, "APIGRepTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  /// <summary>
  /// The IFCAnyHandle equality comparison treats only a null reference as missing, so any handle
  /// object that exists is converted.
  /// </summary>
  internal static unsafe void ConvertIfcAnyHandleToNative(Autodesk.Revit.DB.IFC.IFCAnyHandle managedObj, IFCAnyHandle** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsIFCAnyHandle();
      return;
    }
    // A null handle with kUseNULL clears the slot; any other option falls through to the throw
    // below.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPIIFC\\inc\\APIIFCAnyHandleTypeConverter.h", 85, "APIIFCAnyHandleTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertIfcExtrusionDataToNative(Autodesk.Revit.DB.IFC.IFCExtrusionData managedObj, IFCExtrusionData** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsIFCExtrusionData();
      // The native pointer comes from the object's own getter, so this converter adds no
      // allocation and no ownership transfer of its own.
      return;
    }
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPIIFC\\inc\\APIIFCExtrusionDataTypeConverter.h", 85, "APIIFCExtrusionDataTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertIfcFileToNative(Autodesk.Revit.DB.IFC.IFCFile managedObj, IFCFileOwner** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsIFCFileOwner();
      return;
    }
    // This is the null-input branch for an IFCFile; the same kUseNULL test as every pointer
    // converter decides between writing null and throwing.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPIIFC\\inc\\APIIFCFileOwnerTypeConverter.h", 77, "APIIFCFileOwnerTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertIfcLevelInfoToNative(Autodesk.Revit.DB.IFC.IFCLevelInfo managedObj, IFCLevelInfo** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsIFCLevelInfo();
      return;
    }
    // Reached only for a null IFCLevelInfo with a non-null convParam.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPIIFC\\inc\\APIIFCLevelInfoTypeConverter.h", 77, "APIIFCLevelInfoTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  /// <summary>
  /// Transform converter.
  /// </summary>
  internal static unsafe void ConvertTransformToNative(Autodesk.Revit.DB.Transform managedObj, Trf** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsTrf();
      return;
    }
    // With kUseNULL the slot is explicitly set to null rather than left unchanged, so a stale Trf
    // pointer already in the slot does not survive.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APITrfTypeConverter.h", 72, "APITrfTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void LeaveCriticalBlock(DiscardedObjectsHospice.CriticalBlock* block)
  {
    // The first 8 bytes of block are read as a long and passed to LeaveCriticalSection, so that
    // value must stay the block's first field. Under the Win32 rule, the calling thread must have
    // entered the section before leaving it.
    LeaveCriticalSection(*(long*) block);
  }

  internal static unsafe void ConvertDocumentToNative(Autodesk.Revit.DB.Document managedObj, ADocument** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsADocument();
      return;
    }
    // A null Document with kUseNULL yields a null ADocument pointer; a null Document with any
    // other option throws the ArgumentNullException below.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APIADocumentTypeConverter.h", 81, "APIADocumentTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertCurveElementToNative(Autodesk.Revit.DB.CurveElement managedObj, CurveElem** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsCurveElem();
      return;
    }
    // The CurveElement converter repeats the shared rule; only the getter and the FunctionId
    // differ from the Element converter.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APICurveElemTypeConverter.h", 81, "APICurveElemTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertCurveLoopToNative(Autodesk.Revit.DB.CurveLoop managedObj, CurveLoop** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsCurveLoop();
      return;
    }
    // For a null CurveLoop, kUseNULL gives a null native loop; any other option throws the
    // ArgumentNullException below.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APICurveLoopTypeConverter.h", 81, "APICurveLoopTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertViewToNative(Autodesk.Revit.DB.View managedObj, DBView** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsDBView();
      return;
    }
    // A null View is only accepted when convParam is absent or asks for kUseNULL.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APIDBViewTypeConverter.h", 81, "APIDBViewTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertElementTypeToNative(Autodesk.Revit.DB.ElementType managedObj, ElementType** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsElementType();
      return;
    }
    // A null ElementType follows the same rule: kUseNULL gives null, and any other option throws.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APIElementTypeTypeConverter.h", 81, "APIElementTypeTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertExporterIfcToNative(Autodesk.Revit.DB.IFC.ExporterIFC managedObj, ExporterIFC** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsExporterIFC();
      return;
    }
    // A null ExporterIFC reaches this check only when convParam is non-null; kUseNULL yields null,
    // and any other option throws the ArgumentNullException below.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPIIFC\\inc\\APIExporterIFCTypeConverter.h", 77, "APIExporterIFCTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertFamilyInstanceToNative(Autodesk.Revit.DB.FamilyInstance managedObj, FamilyInstance** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsFamilyInstance();
      return;
    }
    // The FamilyInstance null case is resolved here: kUseNULL writes a null native pointer, and
    // otherwise the method throws.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APIFamilyInstanceTypeConverter.h", 81, "APIFamilyInstanceTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ReleaseEtHandle(crs.et* handle)
  {
    // ReleaseEtHandle is the only release here that routes to DestroyFg, so the et handle must
    // carry the fg layout.
    DestroyFg((CppLayout24.fg*) handle);
  }

  internal static unsafe void ConvertFamilySymbolToNative(Autodesk.Revit.DB.FamilySymbol managedObj, FamilySymbol** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsFamilySymbol();
      return;
    }
    // A null FamilySymbol with kUseNULL clears the slot.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APIFamilySymbolTypeConverter.h", 81, "APIFamilySymbolTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertFamilyToNative(Autodesk.Revit.DB.Family managedObj, Family** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsFamily();
      return;
    }
    // For a null Family, kUseNULL writes null; any other option throws the ArgumentNullException
    // below.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APIFamilyTypeConverter.h", 81, "APIFamilyTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertCurveToNative(Autodesk.Revit.DB.Curve managedObj, GCurve** nativeObj, ManagedToNativeParameter convParam)
  {
    // Curve is tested through GeometryObject like the other geometry converters, and its native
    // form is a GCurve pointer.
    if ((global::Autodesk.Revit.DB.GeometryObject) managedObj == (global::Autodesk.Revit.DB.GeometryObject) null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsConstGCurve();
      return;
    }
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APIGCurveTypeConverter.h", 99, "APIGCurveTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertSolidToNative(Autodesk.Revit.DB.Solid managedObj, Geometry** nativeObj, ManagedToNativeParameter convParam)
  {
    // A Solid is compared as a GeometryObject, and its native form is a general Geometry pointer
    // rather than a solid-specific one.
    if ((global::Autodesk.Revit.DB.GeometryObject) managedObj == (global::Autodesk.Revit.DB.GeometryObject) null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsGeometry();
      return;
    }
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APIGeometryTypeConverter.h", 118, "APIGeometryTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertGeometryObjectToNative(Autodesk.Revit.DB.GeometryObject managedObj, GNode** nativeObj, ManagedToNativeParameter convParam)
  {
    // Here the input is already a GeometryObject, so the cast does not change which equality is
    // applied.
    if ((global::Autodesk.Revit.DB.GeometryObject) managedObj == (global::Autodesk.Revit.DB.GeometryObject) null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsConstGNode();
      return;
    }
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APIGNodeTypeConverter.h", 99, "APIGNodeTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertIfcGeometryInfoToNative(Autodesk.Revit.DB.IFC.IFCGeometryInfo managedObj, IFCAPIGeometryInfo** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsIFCAPIGeometryInfo();
      return;
    }
    // A null IFCGeometryInfo with kUseNULL yields null; any other option throws the
    // ArgumentNullException below.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPIIFC\\inc\\APIIFCAPIGeometryInfoTypeConverter.h", 85, "APIIFCAPIGeometryInfoTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertIfcProductWrapperToNative(Autodesk.Revit.DB.IFC.IFCProductWrapper managedObj, IFCAPIProductWrapper** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsIFCAPIProductWrapper();
      return;
    }
    // For a null IFCProductWrapper, kUseNULL clears the slot and any other option throws.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPIIFC\\inc\\APIIFCAPIProductWrapperTypeConverter.h", 77, "APIIFCAPIProductWrapperTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertIfcTransformSetterToNative(Autodesk.Revit.DB.IFC.IFCTransformSetter managedObj, IFCAPITmpTrfSetter** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsIFCAPITmpTrfSetter();
      return;
    }
    // A null IFCTransformSetter is turned into a null IFCAPITmpTrfSetter pointer only under
    // kUseNULL.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPIIFC\\inc\\APIIFCAPITmpTrfSetterTypeConverter.h", 77, "APIIFCAPITmpTrfSetterTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertIfcExtrusionCreationDataToNative(Autodesk.Revit.DB.IFC.IFCExtrusionCreationData managedObj, IFCExportBodyParams** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsIFCExportBodyParams();
      return;
    }
    // A null IFCExtrusionCreationData with kUseNULL yields a null IFCExportBodyParams pointer;
    // otherwise the method throws.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPIIFC\\inc\\APIIFCExportBodyParamsTypeConverter.h", 85, "APIIFCExportBodyParamsTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertIfcRangeToNative(Autodesk.Revit.DB.IFC.IFCRange managedObj, IFCRange** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsIFCRange();
      return;
    }
    // A null IFCRange with kUseNULL writes null; any other option throws the ArgumentNullException
    // below.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPIIFC\\inc\\APIIFCRangeTypeConverter.h", 85, "APIIFCRangeTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertPlaneToNative(Autodesk.Revit.DB.Plane managedObj, Plane** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsPlane();
      return;
    }
    // A null Plane is accepted only with kUseNULL or with no convParam at all.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APIPlaneTypeConverter.h", 77, "APIPlaneTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertRebarToNative(Autodesk.Revit.DB.Structure.Rebar managedObj, Rebar** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsRebar();
      return;
    }
    // For a null Rebar, kUseNULL writes null and any other option throws.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APIRebarTypeConverter.h", 81, "APIRebarTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertRoofBaseToNative(Autodesk.Revit.DB.RoofBase managedObj, RoofBase** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsRoofBase();
      return;
    }
    // A null RoofBase with kUseNULL writes null into the slot.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APIRoofBaseTypeConverter.h", 81, "APIRoofBaseTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  /// <summary>
  /// Any SpatialElement passed here is handed on as a RoomElem pointer, whatever its managed
  /// subtype.
  /// </summary>
  internal static unsafe void ConvertSpatialElementToNative(Autodesk.Revit.DB.SpatialElement managedObj, RoomElem** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsRoomElem();
      return;
    }
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APIRoomElemTypeConverter.h", 81, "APIRoomElemTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }

  internal static unsafe void ConvertSpatialElementBoundaryOptionsToNative(Autodesk.Revit.DB.SpatialElementBoundaryOptions managedObj, SpatialElementBoundaryOptions** nativeObj, ManagedToNativeParameter convParam)
  {
    if (managedObj == null)
    {
      if (convParam == null)
      {
        return;
      }
    }
    else
    {
      *nativeObj = managedObj.getNativeObjectAsSpatialElementBoundaryOptions();
      return;
    }
    // Reached for a null SpatialElementBoundaryOptions with a non-null convParam. kUseNULL writes
    // null, and any other option throws the ArgumentNullException below.
    if (convParam.Option == ManagedToNativeOption.kUseNULL)
    {
      *nativeObj = null;
      return;
    }
    throw new Autodesk.Revit.Exceptions.ArgumentNullException(new FunctionId("D:\\Sundial\\2015_px64\\Source\\API\\RevitAPI\\inc\\APISpatialElementBoundaryOptionsTypeConverter.h", 72, "APISpatialElementBoundaryOptionsTypeConverter::ManagedToNative"), convParam.ArgName, convParam.ToString());
  }
}
