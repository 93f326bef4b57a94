// Stands in for the game server's items: the item classes themselves come from the game (stubs/EcoServer).
namespace Eco.Gameplay.Items
{
    public abstract class Item
    {
        /// <summary>One instance of every concrete item class in the loaded assemblies built on this API.</summary>
        public static IEnumerable<Item> AllItems => AppDomain.CurrentDomain.GetAssemblies()
            .Where(assembly => assembly.GetReferencedAssemblies().Any(name => name.Name == "Eco"))
            .SelectMany(assembly => assembly.GetTypes())
            .Where(type => type.IsSubclassOf(typeof(Item)) && !type.IsAbstract)
            .Select(type => (Item)Activator.CreateInstance(type));

        public abstract string Group { get; }
        public Type Type => GetType();
    }

    public record Nutrients(float Carbs, float Protein, float Fat, float Vitamins);

    public abstract class FoodItem : Item
    {
        public override string Group => "Food";
        public abstract float Calories { get; }
        public abstract Nutrients Nutrition { get; }
    }
}
