using System.Collections.Generic;
using System.Linq;
using Rock;

public static class GridDefaultModuleHelper
{
    public struct ModulePlacement
    {
        public GridModule Prefab;
        public GridPlacement Placement;
    }

    public static void GetPlacement(GridContainer container, GridModule[] defaultModules, List<ModulePlacement> resultPlacement)
    {
        resultPlacement.Clear();

        // Bottom holes
        var exteriorSources = defaultModules.Where(s => s != null && s.ExteriorDirection == AxisFlags.Top).ToArray();
        // Left holes
        var interiorSources = defaultModules.Where(s => s != null && s.ExteriorDirection == AxisFlags.Right).ToArray();

        // Bottom holes
        if (exteriorSources.Length > 0) // Some exterior module to fill the holes at the bottom
        {
            int sourceIndex = 0;
            for (int z = 0; z < container.SizeZ;)
            {
                // Get the exterior which we will use to fill the hole
                GridModule source = exteriorSources[sourceIndex % exteriorSources.Length];
                int xPosition = (container.SizeX - source.SizeX) / 2;
                int yPosition = container.SizeY - source.SizeY;

                resultPlacement.Add(new ModulePlacement()
                {
                    Prefab = source,
                    Placement = new GridPlacement(xPosition, yPosition, z, 0)
                });

                z += source.SizeZ;
                sourceIndex++;
            }
        }

        // Left holes
        if (interiorSources.Length > 0) // Some interior modules to fill the holes on the left
        {
            int sourceIndex = 0;
            for (int z = 0; z < container.SizeZ;)
            {
                // Get the module which we will use to fill the hole
                GridModule source = interiorSources[sourceIndex % interiorSources.Length];

                resultPlacement.Add(new ModulePlacement()
                {
                    Prefab = source,
                    Placement = new GridPlacement(source.SizeX, 0, z + source.SizeZ, 2)
                });

                resultPlacement.Add(new ModulePlacement()
                {
                    Prefab = source,
                    Placement = new GridPlacement(container.SizeX - source.SizeX, 0, z, 0)
                });

                z += source.SizeZ;
                sourceIndex++;
            }
        }
    }
}
