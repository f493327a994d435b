// Stand-in for FishNet's code generation: weaves RPC and [Server]/[Client] methods of Game.dll to call the stand-in.
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

// Usage: Weaver <Game.dll> <reference dir>...
// At entry of every marked method: prev = RpcRuntime.Enter(this, name, kind, flags, ref conn); if (prev < 0) return default;
// the body then runs inside try { ... } finally { RpcRuntime.Exit(prev); }.
public static class Program
{
    const string Marker = "FishNetStandInWoven";

    // kind: 1 ServerRpc, 2 ObserversRpc, 3 TargetRpc, 4 Server, 5 Client (checked in this order).
    static readonly string[] Kinds = { "FishNet.Object.ServerRpcAttribute", "FishNet.Object.ObserversRpcAttribute",
        "FishNet.Object.TargetRpcAttribute", "FishNet.Object.ServerAttribute", "FishNet.Object.ClientAttribute" };

    public static int Main(string[] args)
    {
        var resolver = new DefaultAssemblyResolver();
        foreach (var dir in args.Skip(1).Append(Path.GetDirectoryName(Path.GetFullPath(args[0])))
                     .Append(Path.GetDirectoryName(typeof(object).Assembly.Location)))
            resolver.AddSearchDirectory(dir);
        bool symbols = File.Exists(Path.ChangeExtension(args[0], ".pdb"));
        using (var module = ModuleDefinition.ReadModule(args[0],
                   new ReaderParameters { ReadWrite = true, ReadSymbols = symbols, AssemblyResolver = resolver }))
        {
            if (module.Types.Any(t => t.Name == Marker))
                return 0;
            var stubs = module.AssemblyReferences.First(r => r.Name == "Stubs");
            var runtime = new TypeReference("FishNet.CodeGenerating", "RpcRuntime", module, stubs);
            var conn = new TypeReference("FishNet.Connection", "NetworkConnection", module, stubs);
            var enter = new MethodReference("Enter", module.TypeSystem.Int32, runtime);
            enter.Parameters.Add(new ParameterDefinition(module.TypeSystem.Object));
            enter.Parameters.Add(new ParameterDefinition(module.TypeSystem.String));
            enter.Parameters.Add(new ParameterDefinition(module.TypeSystem.Int32));
            enter.Parameters.Add(new ParameterDefinition(module.TypeSystem.Int32));
            enter.Parameters.Add(new ParameterDefinition(new ByReferenceType(conn)));
            var exit = new MethodReference("Exit", module.TypeSystem.Void, runtime);
            exit.Parameters.Add(new ParameterDefinition(module.TypeSystem.Int32));

            int count = 0;
            foreach (var method in module.GetTypes().SelectMany(t => t.Methods).Where(m => m.HasBody).ToList())
            {
                int kind = Array.FindIndex(Kinds, k => method.CustomAttributes.Any(a => a.AttributeType.FullName == k)) + 1;
                if (kind == 0)
                    continue;
                var attr = method.CustomAttributes.First(a => a.AttributeType.FullName == Kinds[kind - 1]);
                // Only RequireOwnership and ExcludeOwner are read from the attribute; other
                // FishNet settings on these attributes, such as RunLocally, are ignored here.
                int flags = 0;
                if (kind == 1 && Named(attr, "RequireOwnership", true))
                    flags |= 1;
                if (kind == 2 && Named(attr, "ExcludeOwner", false))
                    flags |= 2;
                // ServerRpc: a trailing NetworkConnection is filled with the caller; TargetRpc: the first is the target.
                ParameterDefinition connParam = null;
                if (kind == 1 && method.Parameters.Count > 0 && IsConn(method.Parameters.Last().ParameterType))
                    connParam = method.Parameters.Last();
                if (kind == 3 && method.Parameters.Count > 0 && IsConn(method.Parameters[0].ParameterType))
                    connParam = method.Parameters[0];
                Weave(method, kind, flags, connParam, conn, enter, exit);
                count++;
            }

            module.Types.Add(new TypeDefinition("", Marker, TypeAttributes.NotPublic | TypeAttributes.Abstract | TypeAttributes.Sealed,
                module.TypeSystem.Object));
            module.Write(new WriterParameters { WriteSymbols = symbols });
            Console.WriteLine($"Weaver: {count} methods woven in {Path.GetFileName(args[0])}");
        }
        return 0;
    }

    static bool Named(CustomAttribute attr, string name, bool fallback)
    {
        foreach (var p in attr.Properties.Concat(attr.Fields))
            if (p.Name == name)
                return (bool)p.Argument.Value;
        return fallback;
    }

    static bool IsConn(TypeReference type) => type.FullName == "FishNet.Connection.NetworkConnection";

    /// <summary>
    /// The marked method keeps its own body, which runs in place whenever Enter returns zero or
    /// more; FishNet's generated code instead sends an RPC call as a network message and runs the
    /// body where it is received.
    /// </summary>
    static void Weave(MethodDefinition method, int kind, int flags, ParameterDefinition connParam, TypeReference conn,
        MethodReference enter, MethodReference exit)
    {
        var body = method.Body;
        body.SimplifyMacros();
        body.InitLocals = true;
        var il = body.GetILProcessor();
        var ret = method.ReturnType;
        bool isVoid = ret.MetadataType == MetadataType.Void;
        var prev = new VariableDefinition(method.Module.TypeSystem.Int32);
        body.Variables.Add(prev);
        VariableDefinition result = null;
        if (!isVoid)
        {
            result = new VariableDefinition(ret);
            body.Variables.Add(result);
        }

        var first = body.Instructions[0];
        var end = isVoid ? il.Create(OpCodes.Ret) : il.Create(OpCodes.Ldloc, result);

        // Every return leaves the try block instead; the value goes to `result`.
        foreach (var ins in body.Instructions.Where(i => i.OpCode == OpCodes.Ret).ToList())
        {
            if (isVoid)
            {
                ins.OpCode = OpCodes.Leave;
                ins.Operand = end;
            }
            else
            {
                ins.OpCode = OpCodes.Stloc;
                ins.Operand = result;
                il.InsertAfter(ins, il.Create(OpCodes.Leave, end));
            }
        }

        var skip = isVoid ? il.Create(OpCodes.Ret) : il.Create(OpCodes.Ldloca, result);
        var prologue = new[]
        {
            method.IsStatic ? il.Create(OpCodes.Ldnull) : il.Create(OpCodes.Ldarg_0),
            il.Create(OpCodes.Ldstr, method.DeclaringType.Name + "." + method.Name),
            il.Create(OpCodes.Ldc_I4, kind),
            il.Create(OpCodes.Ldc_I4, flags),
            connParam != null ? il.Create(OpCodes.Ldarga, connParam) : il.Create(OpCodes.Ldloca, AddLocal(body, conn)),
            il.Create(OpCodes.Call, enter),
            il.Create(OpCodes.Stloc, prev),
            il.Create(OpCodes.Ldloc, prev),
            il.Create(OpCodes.Ldc_I4_0),
            il.Create(OpCodes.Blt, skip),
        };
        foreach (var ins in prologue)
            il.InsertBefore(first, ins);

        var fin = il.Create(OpCodes.Ldloc, prev);
        il.Append(fin);
        il.Append(il.Create(OpCodes.Call, exit));
        il.Append(il.Create(OpCodes.Endfinally));
        il.Append(end);
        if (!isVoid)
            il.Append(il.Create(OpCodes.Ret));
        il.Append(skip);
        if (!isVoid)
        {
            il.Append(il.Create(OpCodes.Initobj, ret));
            il.Append(il.Create(OpCodes.Ldloc, result));
            il.Append(il.Create(OpCodes.Ret));
        }

        body.ExceptionHandlers.Add(new ExceptionHandler(ExceptionHandlerType.Finally)
        {
            TryStart = first, TryEnd = fin, HandlerStart = fin, HandlerEnd = end,
        });
        body.OptimizeMacros();
    }

    static VariableDefinition AddLocal(MethodBody body, TypeReference type)
    {
        var v = new VariableDefinition(type);
        body.Variables.Add(v);
        return v;
    }
}
