/// <summary>
/// One bar of the invasion screen's scroll list (a wanted rival or a bonus). Bars are chained
/// through NextScrollBar, so a cleared bar can reveal the one after it.
/// </summary>
public interface IInvasionScrollBar
{
	IInvasionScrollBar NextScrollBar { get; set; }

	void SetNumbering(int number);

	void InitUI();

	void SetUI();
}
