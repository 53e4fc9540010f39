/*
 * Boarding drone placed at a BoardingDroneLocation by DeployTo and hidden again by Return, which
 * runs on use or when the timeout routine fires. HasTimeouted lets callers tell a timeout from a
 * normal return.
 */
using UnityEngine;

public class BoardingDrone : MonoBehaviour
{
    [SerializeField]
    private float m_timeout = 10f;

    private ModuleBoardingDrone m_home;
    private Routine m_timeoutRoutine;
    private bool m_hasTimeouted;

    public bool IsDeployed => isActiveAndEnabled;
    public bool HasTimeouted => m_hasTimeouted;

    private void Awake()
    {
        // The wait is built once in Awake, so later changes to m_timeout have no effect.
        m_timeoutRoutine = new Routine(this, OnTimeout, new WaitForSeconds(m_timeout));
    }

    public void Initialize(ModuleBoardingDrone home)
    {
        m_home = home;
    }

    public void ResetTimeout()
    {
        m_hasTimeouted = false;
        m_timeoutRoutine.Restart();
    }

    private void OnTimeout()
    {
        m_hasTimeouted = true;
        Return();
    }

    public void DeployTo(BoardingDroneLocation site)
    {
        transform.SetPositionAndRotation(site.transform.position, site.transform.rotation);
        gameObject.SetActive(true);
        ResetTimeout();
    }

    public void Return()
    {
        gameObject.SetActive(false);
    }

    public void Use(GameObject user)
    {
        // Ignored unless the home module is active; Initialize must have set m_home first.
        if (m_home.IsActive)
        {
            m_home.ReturnUser(user);
            Return();
        }
    }
}
