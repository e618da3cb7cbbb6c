// Stand-in for the ReactiveUI.Fody weaver: each [Reactive] auto-property's setter becomes
// this.RaiseAndSetIfChanged(ref backingField, value, "Name").
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

public class ModuleWeaver : BaseModuleWeaver
{
    public override void Execute()
    {
        var raiseAndSetIfChanged = ModuleDefinition.ImportReference(
            FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions").Methods.First(m => m.Name == "RaiseAndSetIfChanged"));

        // This stub rewrites only [Reactive] properties, while the ReactiveUI.Fody weaver also
        // handles [ObservableAsProperty] properties.
        foreach (var property in ModuleDefinition.GetTypes().SelectMany(t => t.Properties).ToList())
        {
            var attribute = property.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute");
            if (attribute == null)
                continue;

            var backingField = property.DeclaringType.Fields.FirstOrDefault(f => f.Name == $"<{property.Name}>k__BackingField")
                ?? throw new WeavingException($"{property.DeclaringType.Name}.{property.Name} is not an auto-property");
            var call = new GenericInstanceMethod(raiseAndSetIfChanged);
            call.GenericArguments.Add(property.DeclaringType);
            call.GenericArguments.Add(property.PropertyType);

            var instructions = property.SetMethod.Body.Instructions;
            instructions.Clear();
            instructions.Add(Instruction.Create(OpCodes.Ldarg_0));
            instructions.Add(Instruction.Create(OpCodes.Ldarg_0));
            instructions.Add(Instruction.Create(OpCodes.Ldflda, backingField));
            instructions.Add(Instruction.Create(OpCodes.Ldarg_1));
            instructions.Add(Instruction.Create(OpCodes.Ldstr, property.Name));
            instructions.Add(Instruction.Create(OpCodes.Call, call));
            instructions.Add(Instruction.Create(OpCodes.Pop));
            instructions.Add(Instruction.Create(OpCodes.Ret));
            property.CustomAttributes.Remove(attribute);
        }
    }

    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "ReactiveUI";
    }
}
