/*
 * Every frame, rebuilds the recipe tabs from all recipes in the runtime asset database, keeping
 * those the parent factory UI marks visible and letting its grouping add and sort them. The active
 * recipes go to the recipe list, and one tab is added per group. Toggled-on tabs set the active
 * group. Nothing happens without an IFactoryUi in the parents.
 */
using UnityEngine;

public class RecipeTabPanelUi : MonoBehaviour {
    public IFactoryUi FactoryUi { get; private set; }

    [SerializeField]
    private ItemCollection<RecipeGroup, RecipeTabUi> m_groups = null;

    [SerializeField]
    private RecipesUi m_recipesUi = null;


    private bool m_initialized = false;


    private RecipeGroupingData m_grouping = new();


    private void Awake() {
        FactoryUi = GetComponentInParent<IFactoryUi>();
    }

    private void OnEnable() {
        // Makes the next refresh set each tab's toggle from the group's IsActive, instead of
        // keeping the toggle state from earlier frames.
        m_initialized = false;
    }

    private void Update() {
        Refresh();
    }

    private void Refresh() {
        m_grouping.Clear();

        if (FactoryUi != null) {
            foreach (var recipe in RuntimeAssetDatabase.Get<Recipe>()) {
                // A recipe with no output item, or with an amount of zero or less, is skipped and
                // logs a warning on every frame.
                if (recipe.Output.Item == null || recipe.Output.Amount <= 0) {
                    Debug.LogWarningFormat(recipe, "Recipe '{0}' has no output", recipe.name);
                } else if (FactoryUi.IsVisible(recipe)) {
                    FactoryUi.Grouping.Add(recipe, m_grouping);
                }
            }

            FactoryUi.Grouping.Sort(m_grouping);

            m_recipesUi.Recipes = m_grouping.ActiveRecipes;

            using (m_groups.Clear()) {
                foreach (var group in m_grouping.Groups) {
                    var element = m_groups.Add(group);
                    if (!m_initialized) {
                        element.IsOn = group.IsActive;
                    }

                    if (element.IsOn) {
                        FactoryUi.Grouping.SetActiveGroup(group);
                    }
                }
            }

            m_initialized = true;
        }
    }
}
