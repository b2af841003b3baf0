/*
 * Holds the editable state of a grid layout as a list of rectangular areas plus separator lines
 * derived from their shared edges, and converts that state back into a GridLayout made of ratios
 * and an area-index arrangement. Platform pointer events drive it. A pointer move updates the
 * hover cursor and the preview line for a new split. A primary click splits the area under the
 * pointer, and a secondary click either flips the preview orientation or merges the areas around a
 * hovered separator. A press followed by drag events moves a separator and resizes the areas
 * beside it, with SetupSeparators rebuilding the separator list after area changes and
 * StateChanged letting a listener redraw.
 */
using Microsoft.Maui.Graphics;
using ScreenInStyle.Slicer.Layout;
using Wmg = Microsoft.Maui.Graphics;

namespace ScreenInStyle.UI.Contents.Slicer.LayoutCustomize;

/// <summary>
/// グリッド状のレイアウトのカスタマイズの画面状態
/// </summary>
internal class GridCustomizeState : ICustomizeState
{
    /// <summary>
    /// Raised through NotifyStateChanged after pointer moves, splits, orientation flips, accepted
    /// drag steps and drag completion, so a listener can redraw from Areas, Separators and
    /// GetHighlightState.
    /// </summary>
    public event EventHandler? StateChanged;

    /// <summary>
    /// Ten percent of the edit area in each dimension: an 800 by 600 edit area gives a minimum of
    /// 80 by 60. Splits and drags that would make any area smaller than this are refused.
    /// </summary>
    public Wmg.Size MinimumAreaSize => EditAreaSize * 0.1;

    Wmg.Size EditAreaSize_;

    public Wmg.Size EditAreaSize
    {
        get => EditAreaSize_;
        // Assigning a size regenerates every area from the layout passed to the constructor, so
        // splits, merges and drags made before the assignment are replaced by the original layout
        // scaled to the new size.
        set
        {
            EditAreaSize_ = value;
            this.FromLayout(base_layout_);
        }
    }

    /// <summary>
    /// 元のレイアウト
    /// </summary>
    GridLayout base_layout_;

    /// <summary>
    /// 領域
    /// </summary>
    List<Area> Areas_ = new List<Area>();

    /// <summary>
    /// セパレータ
    /// </summary>
    List<Separator> Separators_ = new List<Separator>();

    /// <summary>
    /// ポインターの位置
    /// </summary>
    Point PointerLocation_;


    public Point PointerLocation
    {
        get => PointerLocation_;
        // The cursor type and the new-separator preview are recomputed from the new point before
        // StateChanged is raised, so listeners see all three updated together.
        set
        {
            PointerLocation_ = value;
            UpdateCurrentCursor();
            UpdateNewSeparatorLine();
            NotifyStateChanged();
        }
    }

    /// <summary>
    /// Chosen in UpdateCurrentCursor from the grabbed separator or, when there is none, from the
    /// hovered separator.
    /// </summary>
    public CursorType CurrentCursorType { get; private set; }

    public static class Constants
    {
        /// <summary>
        /// Maximum distance, in area coordinates, between a dragged separator and a snap candidate
        /// for the drag to jump to that candidate.
        /// </summary>
        public static int SnapDistance = 5;
        /// <summary>
        /// Unit used for hit testing: it sets the width of a separator's grab band and the inset
        /// margin inside each area where no new split is previewed.
        /// </summary>
        public static double SeparatorLineWidth = 4;
    }

    public IReadOnlyList<Area> Areas => Areas_.AsReadOnly();

    public IReadOnlyList<Separator> Separators => Separators_.AsReadOnly();

    /// <summary>
    /// A mutable rectangle. Separators and the drag code hold references to these same Area
    /// objects, so changing Bounds through a separator also changes what Areas returns.
    /// </summary>
    public class Area
    {
        public Wmg.Rect Bounds { get; set; }

        public Area(Wmg.Rect bounds)
        {
            Bounds = bounds;
        }
    }

    public class Separator
    {
        public SeparatorOrientation Orientation { get; set; }
        public Point Position { get; set; }
        public double Length { get; set; }

        /// <summary>
        /// The areas that have an edge on this separator, on either side, forming one adjacent
        /// group. Dragging resizes these areas, and removing the separator merges them.
        /// </summary>
        public List<Area> RelatedArea { get; set; }

        public Separator(SeparatorOrientation orientation, Point start, double length, List<Area> relatedArea)
        {
            Orientation = orientation;
            Position = start;
            Length = length;
            RelatedArea = relatedArea;
        }

        /// <summary>
        /// ドラッグに反応する領域を返す
        /// </summary>
        /// <returns></returns>
        public Wmg.Rect GrabbableArea()
        {
            // The band spans four line widths across the separator and stops one line width short
            // of each end. For a horizontal separator at (0, 100) with length 200, the result is
            // the rectangle at (4, 92) sized 192 by 16.
            switch (Orientation)
            {
                case SeparatorOrientation.Horizontal:
                    return new Wmg.Rect(
                        Position.X + Constants.SeparatorLineWidth,
                        Position.Y - 2 * Constants.SeparatorLineWidth,
                        Length - 2 * Constants.SeparatorLineWidth,
                        4 * Constants.SeparatorLineWidth);
                case SeparatorOrientation.Vertical:
                    return new Wmg.Rect(
                        Position.X - 2 * Constants.SeparatorLineWidth,
                        Position.Y + Constants.SeparatorLineWidth,
                        4 * Constants.SeparatorLineWidth,
                        Length - 2 * Constants.SeparatorLineWidth);
            }

            return default;
        }
    }

    /// <summary>
    /// The layout is kept so that later EditAreaSize assignments can rebuild the areas from it.
    /// Until a size is assigned, the areas are computed against the default EditAreaSize.
    /// </summary>
    public GridCustomizeState(GridLayout base_layout)
    {
        base_layout_ = base_layout;

        this.FromLayout(base_layout);
    }

    /// <summary>
    /// <see cref="GridLayout"/> からの変換
    /// </summary>
    /// <param name="layout"></param>
    void FromLayout(GridLayout layout)
    {
        // The edit size is truncated to whole numbers for the integer rectangle passed to
        // GetRegions. Each returned region becomes a new Area, so Area references held before this
        // call are no longer in Areas.
        this.Areas_ = layout.GetRegions(new System.Drawing.Rectangle(0, 0, (int)EditAreaSize.Width, (int)EditAreaSize.Height))
            .Select(r => new Area(new Wmg.Rect(r.X, r.Y, r.Width, r.Height))).ToList();

        this.SetupSeparators();

        NotifyStateChanged();
    }

    /// <summary>
    /// セパレータの初期化をする
    /// </summary>
    void SetupSeparators()
    {
        // Separators are rebuilt from scratch from the current area edges, which discards any
        // positions or lengths that a drag changed in place.
        this.Separators_.Clear();

        // 縱のセパレータを作る
        var v_separators =
            (from x in this.Areas_ select x.Bounds.Left) // X座標これが元の左端
            .Where(x => x != 0)
            .OrderBy(x => x)
            .Distinct()
            .SelectMany(x =>
                // 今の位置に関わってくる領域を隣接するものでまとめる
                from areas in GroupAdjacentAreas(this.Areas_.Where(a => a.Bounds.Left == x || a.Bounds.Right == x).ToList())
                let top = areas.Min(a => a.Bounds.Top)
                select new Separator(
                    SeparatorOrientation.Vertical,
                    new Wmg.Point(x, top),
                    areas.Max(a => a.Bounds.Bottom) - top,
                    areas));

        // Each distinct non-zero left edge is a candidate line. The areas with either edge on that
        // X are split into adjacent groups, and each group yields one vertical separator running
        // from its smallest top to its largest bottom. For areas (0,0,100,200) and
        // (100,0,100,200), X = 100 touches both, they are side by side, and the result is one
        // separator at (100, 0) with length 200.
        this.Separators_.AddRange(v_separators);

        // 横のセパレータを作る
        var h_separators =
            (from x in this.Areas_ select x.Bounds.Top) // Y座標これが元の上端
            .Where(x => x != 0)
            .OrderBy(x => x)
            .Distinct()
            .SelectMany(x =>
                // 今の位置に関わってくる領域を隣接するものでまとめる
                from areas in GroupAdjacentAreas(this.Areas_.Where(a => a.Bounds.Top == x || a.Bounds.Bottom == x).ToList())
                let left = areas.Min(a => a.Bounds.Left)
                select new Separator(
                    SeparatorOrientation.Horizontal,
                    new Wmg.Point(left, x),
                    areas.Max(a => a.Bounds.Right) - left,
                    areas));

        // Horizontal separators are built the same way from the distinct non-zero top edges, each
        // spanning its group's smallest left to largest right.
        this.Separators_.AddRange(h_separators);
    }

    /// <summary>
    /// 隣接している領域ごとにまとめる
    /// </summary>
    /// <param name="related_areas"></param>
    /// <returns></returns>
    internal static List<List<Area>> GroupAdjacentAreas(List<Area> related_areas)
    {
        // Single pass: each area joins the first existing group that holds an area sharing an edge
        // with it, or else starts a new group. Groups already formed are not joined to each other
        // when a later area touches more than one of them.
        var groups = new List<List<Area>>();

        foreach (var area in related_areas)
        {
            var added = false;

            foreach (var group in groups)
            {
                if (group.Any(x => IsAdjacent(x, area)))
                {
                    group.Add(area);
                    added = true;
                    break;
                }
            }

            if (!added)
            {
                groups.Add(new List<Area> { area });
            }
        }

        return groups;
    }

    /// <summary>
    /// 二つの領域が辺で接しているかどうか
    /// </summary>
    /// <param name="area_a"></param>
    /// <param name="area_b"></param>
    /// <returns></returns>
    internal static bool IsAdjacent(Area area_a, Area area_b)
    {
        var a = area_a.Bounds;
        var b = area_b.Bounds;

        // Edges must coincide exactly, and the perpendicular spans must overlap by a positive
        // amount, so areas touching only at a corner are not adjacent. For a at (0,0,100,100) and
        // b at (100,100,50,50), a.Right equals b.Left, but a.Bottom > b.Top is 100 > 100, which is
        // false.
        var horizontally_adjacent = (a.Right == b.Left || a.Left == b.Right) && a.Top < b.Bottom && a.Bottom > b.Top;
        var vertically_adjacent = (a.Bottom == b.Top || a.Top == b.Bottom) && a.Left < b.Right && a.Right > b.Left;

        return horizontally_adjacent || vertically_adjacent;
    }

    /// <summary>
    /// レイアウトに変換する。
    /// </summary>
    /// <returns></returns>
    public ILayout ToLayout()
    {
        // Every distinct left or right edge becomes a column boundary, and every distinct top or
        // bottom edge becomes a row boundary, sorted ascending. The result is the coarsest grid on
        // which every area edge lies.
        var v_separators = (from x in this.Areas select x.Bounds.Left).Concat(from x in this.Areas select x.Bounds.Right).OrderBy(x => x).Distinct().ToList();
        var h_separators = (from x in this.Areas select x.Bounds.Top).Concat(from x in this.Areas select x.Bounds.Bottom).OrderBy(x => x).Distinct().ToList();

        // Each ratio is the gap between consecutive boundaries divided by the edit size. With
        // column boundaries 0, 100 and 200 in a 200-wide edit area, the column ratios are 0.5 and
        // 0.5.
        var v_ratios = v_separators.Zip(v_separators.Skip(1), (x, y) => (y - x) / this.EditAreaSize.Width);
        var h_ratios = h_separators.Zip(h_separators.Skip(1), (x, y) => (y - x) / this.EditAreaSize.Height);

        List<List<int>> arrangement = new();

        // One row is built per row gap and one entry per column gap, so an area spanning several
        // cells appears under the same index in each of those cells.
        for (int y_index = 0; y_index < h_separators.Count - 1; y_index++)
        {
            List<int> row = new();

            for (int x_index = 0; x_index < v_separators.Count - 1; x_index++)
            {
                var mid_x = v_separators[x_index];
                var mid_y = h_separators[y_index];

                // The probe point is the cell's top-left corner taken from the boundary lists. The
                // entry is the index of the first area whose bounds contain that point, or -1 when
                // none does. Two side-by-side areas covering 0..100 and 100..200 give the single
                // row [0, 1].
                var index_of_area = this.Areas_.FindIndex(x => x.Bounds.Contains(mid_x, mid_y));

                row.Add(index_of_area);
            }
            arrangement.Add(row);
        }

        return new GridLayout(
            new Dictionary<string, string>(),
            h_ratios.ToList(),
            v_ratios.ToList(),
            arrangement);
    }

    /// <summary>
    /// Used by both splitting and dragging to reject any result smaller than MinimumAreaSize in
    /// either dimension.
    /// </summary>
    bool IsValidAreaSize(Wmg.Rect area) =>
        area.Width >= this.MinimumAreaSize.Width && area.Height >= this.MinimumAreaSize.Height;

    /// <summary>
    /// Returns the first separator whose grab band contains the pointer. Where bands overlap, the
    /// one earlier in the list wins, and SetupSeparators adds vertical separators before horizontal
    /// ones.
    /// </summary>
    Separator? FindFocusedSeparator() =>
        this.Separators_.FirstOrDefault(x => x.GrabbableArea().Contains(this.PointerLocation));

    /// <summary>
    /// ハイライト状態を取得
    /// </summary>
    /// <returns></returns>
    public (bool, Wmg.Rect?) GetHighlightState()
    {
        // ドラッグ中はハイライトしない
        if (this.grabbed_separator_ != null)
        {
            // The first value says whether to highlight at all, and the second is the rectangle to
            // highlight. Nothing is highlighted during a drag.
            return (false, null);
        }
        else
        {
            var focused_separator = this.FindFocusedSeparator();

            if (focused_separator == null)
            {
                // グラブ可能な領域に焦点が当たっていない時は新規のセパレータを表示する
                return (true, null);
            }
            else
            {
                // Returns the grab band of the hovered separator, which is the same band
                // FindFocusedSeparator tested.
                return (true, focused_separator.GrabbableArea());
            }
        }
    }

    /// <summary>
    /// 新規のセパレータの向き
    /// </summary>
    public SeparatorOrientation NewSeparatorOrientation { get; private set; }

    /// <summary>
    /// 新規のセパレータの位置
    /// </summary>
    public Point SeparatorLocation { get; private set; }

    /// <summary>
    /// 新規のセパレータを追加する領域
    /// </summary>
    public Area? SeparatorTargetArea { get; private set; }

    public bool CanSeparateCurrentArea()
    {
        // The target is set by UpdateNewSeparatorLine and cleared after a split, so this returns
        // false until the pointer moves inside an area's inset.
        if (SeparatorTargetArea == null)
        {
            return false;
        }

        // 分割した後の領域を求める
        var new_areas = this.ComputeSeparatedBounds();

        if (!new_areas.HasValue)
        {
            return false;
        }

        var (area1, area2) = new_areas.Value;

        // Both halves must reach the minimum size. With a minimum width of 80, a vertical split 50
        // units into a 300-wide area is refused because the left half is only 50 wide.
        return this.IsValidAreaSize(area1) && this.IsValidAreaSize(area2);
    }

    void FlipNewSeparatorOrientation()
    {
        // Toggles between the two orientations, and the preview line and the next split then use
        // the new value.
        this.NewSeparatorOrientation = this.NewSeparatorOrientation switch
        {
            SeparatorOrientation.Vertical => SeparatorOrientation.Horizontal,
            SeparatorOrientation.Horizontal => SeparatorOrientation.Vertical
        };

        NotifyStateChanged();
    }

    #region セパレータ追加
    /// <summary>
    /// 現在のエリアを新規のセパレータで区切る
    /// </summary>
    void SeparateCurrentArea()
    {
        // 指定された領域を指定された場所で replace する
        void ReplaceArea(Area old_area, Area[] new_areas)
        {
            // Replacing in place puts the halves at the old area's list position, so the other
            // areas keep their relative order for ToLayout's first-match lookup.
            var index = this.Areas_.IndexOf(old_area);

            if (index >= 0)
            {
                this.Areas_.RemoveAt(index);
                this.Areas_.InsertRange(index, new_areas);
            }
        }

        if (SeparatorTargetArea == null)
        {
            return;
        }

        // Uses the same size check as CanSeparateCurrentArea, so a click that would create an
        // undersized half changes nothing.
        if (!this.CanSeparateCurrentArea())
        {
            return;
        }

        var new_areas = this.ComputeSeparatedBounds();

        if (new_areas == null)
        {
            return;
        }

        var area1 = new Area(new_areas.Value.Item1);
        var area2 = new Area(new_areas.Value.Item2);

        ReplaceArea(this.SeparatorTargetArea, new[] { area1, area2 });

        // With the target cleared, a second click without a pointer move does nothing, since only
        // UpdateNewSeparatorLine sets the target again.
        this.SeparatorTargetArea = null;

        // The split created a new shared edge, so the separators must be derived again.
        this.SetupSeparators();
        NotifyStateChanged();
    }

    /// <summary>
    /// セパレータを置いたときに二つに分割された領域を計算する
    /// </summary>
    /// <returns></returns>
    (Wmg.Rect Area1, Wmg.Rect Area2)? ComputeSeparatedBounds()
    {
        if (SeparatorTargetArea == null)
        {
            return null;
        }

        var target_area = SeparatorTargetArea.Bounds;

        // area1 は上側か、左側のほう、 area2 下側か右側のほう
        Wmg.Rect area1 = target_area, area2 = target_area;

        // Rect is a value type, so area1 and area2 start as copies of the target bounds, and
        // editing them leaves the Area untouched. SeparatorLocation is relative to the target's
        // origin: for a target at X = 100 with width 200 and SeparatorLocation.X = 50, the split
        // falls at X = 150, giving 100..150 and 150..300.
        if (this.NewSeparatorOrientation == SeparatorOrientation.Vertical)
        {
            var separate_x = target_area.Left + this.SeparatorLocation.X;

            area1.Right = separate_x;

            area2.Left = separate_x;
            // Right is set again after Left so that the second half ends at the target's right
            // edge, whatever the Left setter did to its width.
            area2.Right = target_area.Right;
        }
        else if (this.NewSeparatorOrientation == SeparatorOrientation.Horizontal)
        {
            var separate_y = target_area.Top + this.SeparatorLocation.Y;

            area1.Bottom = separate_y;

            area2.Top = separate_y;
            area2.Bottom = target_area.Bottom;
        }

        return (area1, area2);
    }
    #endregion

    #region マウスのクリック
    /// <summary>
    /// A primary click splits the area under the pointer using the current preview orientation and
    /// position.
    /// </summary>
    public void OnMouseClicked()
    {
        this.SeparateCurrentArea();
    }

    public void OnMouseSecondaryClicked()
    {
        // A hovered separator takes priority: a secondary click on its grab band merges the areas
        // around it instead of flipping the preview orientation.
        if (this.FindFocusedSeparator() == null)
        {
            // グラブしている領域がないとき(新規のセパレータの表示状態)は表示を反転する

            this.FlipNewSeparatorOrientation();
        }
        else
        {
            // グラブしている領域があるときそのセパレータを削除する
            this.RemoveSeparator();
        }
    }
    #endregion

    void UpdateNewSeparatorLine()
    {
        // マウスがある領域を調べる。
        (Wmg.Rect, Area) GetMouseInfo(Area area)
        {
            // The area is shrunk by one line width on every side, so a pointer within that margin
            // of an edge previews no split.
            var area_rect = new Wmg.Rect(
                area.Bounds.X + Constants.SeparatorLineWidth,
                area.Bounds.Y + Constants.SeparatorLineWidth,
                area.Bounds.Width - 2 * Constants.SeparatorLineWidth,
                area.Bounds.Height - 2 * Constants.SeparatorLineWidth
                );

            return (area_rect, area);
        }

        // When no inset contains the pointer, FirstOrDefault yields the default tuple, whose area
        // is null, and that clears the target.
        var target_area = this.Areas_.Select(GetMouseInfo).FirstOrDefault(x => x.Item1.Contains(this.PointerLocation));

        this.SeparatorTargetArea = target_area.Item2;

        // When no area is found, SeparatorLocation keeps its previous value. It has meaning only
        // together with a non-null target.
        if (this.SeparatorTargetArea != null)
        {
            // 見つかった領域内での相対座標を計算する。
            this.SeparatorLocation = new Wmg.Point(
                this.PointerLocation.X - SeparatorTargetArea.Bounds.X,
                this.PointerLocation.Y - SeparatorTargetArea.Bounds.Y);
        }
    }

    #region グラブしているセパレータの情報
    /// <summary>
    /// 吸着できるセパレータのリスト
    /// </summary>
    List<Separator> snapable_separators_ = new();

    /// <summary>
    /// グラブしている分割線
    /// </summary>
    Separator? grabbed_separator_;

    /// <summary>
    /// ドラッグ開始時のカーソルの位置
    /// </summary>
    Point drag_start_posision_;

    /// <summary>
    /// マウスが押された時の位置
    /// </summary>
    Point pointer_pressed_position_;
    #endregion

    #region セパレータドラッグ

    /// <summary>
    /// セパレータのドラッグが始まった時
    /// </summary>
    void SeparatorDragStarted()
    {
        // ドラッグ開始時のカーソルの位置
        this.drag_start_posision_ = this.pointer_pressed_position_;
        // The separator is picked at the press position recorded by OnPointerPressed, not at the
        // current pointer location, so OnPointerPressed must run before OnDragStarted.
        this.grabbed_separator_ = this.Separators_.FirstOrDefault(x => x.GrabbableArea().Contains(this.drag_start_posision_));

        // If the press missed every grab band, grabbed_separator_ stays null and the following
        // drag updates do nothing.
        if (this.grabbed_separator_ != null)
        {
            // ドラッグしているセパレータに吸着するセパレータのリストを作る。
            this.snapable_separators_ = this.FindSnapableSeparators(this.grabbed_separator_).ToList();
        }

        // The grabbed separator now decides the cursor, so the resize cursor stays for the whole
        // drag even if the pointer leaves the grab band.
        this.UpdateCurrentCursor();
    }

    /// <summary>
    /// セパレータのドラッグが更新されたとき
    /// </summary>
    /// <param name="delta"></param>
    void SeparatorDragUpdated(Wmg.Point delta)
    {
        // Drags that did not start on a separator are ignored.
        if (this.grabbed_separator_ == null)
        {
            return;
        }

        if (this.grabbed_separator_.Orientation == SeparatorOrientation.Vertical)
        {
            var current_posision = this.grabbed_separator_.Position;
            // The new X is the press position plus the drag offset, not the old separator X plus
            // the offset, so the line follows the pointer's column.
            var new_position = this.grabbed_separator_.Position with { X = drag_start_posision_.X + delta.X };

            // スナップで近いかどうか調べる
            var snapable_separator =
                this.snapable_separators_.FirstOrDefault(x => Math.Abs(x.Position.X - new_position.X) <= Constants.SnapDistance);

            // For example, a candidate at X = 200 and a new X of 203 are 3 apart, which is within
            // SnapDistance 5, so the new X becomes 201.
            if (snapable_separator != null)
            {
                // スナップさせる。 差分で計算しているので +1 しないと永久に吸着してしまう
                new_position = new_position with { X = snapable_separator.Position.X + 1 };
            }

            // Areas on each side are found by exact equality with the separator's current X. This
            // holds because each accepted step moves the separator and the adjacent area edges to
            // the same value.
            var left_side_areas = this.grabbed_separator_.RelatedArea.Where(x => x.Bounds.Right == current_posision.X).ToList();
            var right_side_area = this.grabbed_separator_.RelatedArea.Where(x => x.Bounds.Left == current_posision.X).ToList();

            // Separators ending exactly at the current X get their length changed to reach the new
            // X, and separators starting there get their start moved, so lines meeting this one
            // stay attached. These searches do not filter by orientation.
            var left_separator = this.Separators_.Where(x => x.Position.X + x.Length == current_posision.X).ToList();
            var right_separator = this.Separators_.Where(x => x.Position.X == current_posision.X).ToList();

            var new_bounds_left_area =
                left_side_areas.Select(x =>
                {
                    var b = x.Bounds;
                    b.Right = new_position.X;
                    return b;
                     });

            var new_bounds_right_area =
                right_side_area.Select(x =>
                {
                    var b = x.Bounds;
                    b.Left = new_position.X;
                    // Right is restored after moving Left, so the area's right edge stays fixed
                    // and only its left edge follows the separator.
                    b.Right = x.Bounds.Right;
                    return b;
                });


            // 新しく形成される領域の幅をチェック
            if (!new_bounds_left_area.Concat(new_bounds_right_area).All(IsValidAreaSize))
            {
                // If any resized area would fall below MinimumAreaSize, the whole step is dropped:
                // the separator, the areas and the other separators stay put, and no StateChanged
                // is raised. With a minimum width of 80, dragging to X = 250 next to a right area
                // ending at 300 leaves a width of 50 and is refused.
                return;
            }

            // Changes are applied only after validation, so either all affected areas and
            // separators move or none do.
            this.grabbed_separator_.Position = new_position;

            // 領域を新しい値で更新
            left_side_areas.Zip(new_bounds_left_area).ForEach(x => x.Item1.Bounds = x.Item2);

            right_side_area.Zip(new_bounds_right_area).ForEach(x => x.Item1.Bounds = x.Item2);

            left_separator.ForEach(x =>
            {
                x.Length = new_position.X - x.Position.X;
            });

            right_separator.ForEach(x =>
            {
                x.Position = x.Position with { X = new_position.X };
            });
        }
        else if (this.grabbed_separator_.Orientation == SeparatorOrientation.Horizontal)
        {
            var current_position = this.grabbed_separator_.Position;
            // Mirrors the vertical case with Y and heights. The new Y is the press Y plus the
            // offset, snapping uses Y distance, and the areas above and below are matched by their
            // bottom and top edges.
            var new_position = this.grabbed_separator_.Position with { Y = drag_start_posision_.Y + delta.Y };

            // スナップで近いかどうか調べる
            var snapable_separator =
                this.snapable_separators_.FirstOrDefault(x => Math.Abs(x.Position.Y - new_position.Y) <= Constants.SnapDistance);

            if (snapable_separator != null)
            {
                // スナップさせる。 差分で計算しているので +1 しないと永久に吸着してしまう
                new_position = new_position with { Y = snapable_separator.Position.Y + 1 };
            }

            var top_side_areas = this.grabbed_separator_.RelatedArea.Where(x => x.Bounds.Bottom == current_position.Y).ToList();
            var bottom_side_areas = this.grabbed_separator_.RelatedArea.Where(x => x.Bounds.Top == current_position.Y).ToList();

            var top_separators = this.Separators_.Where(x => x.Position.Y + x.Length == current_position.Y).ToList();
            var bottom_separators = this.Separators_.Where(x => x.Position.Y == current_position.Y).ToList();

            var new_bounds_top_area =
                top_side_areas.Select(x =>
                {
                    var b = x.Bounds;
                    b.Bottom = new_position.Y;
                    return b;
                });

            var new_bounds_bottom_area =
                bottom_side_areas.Select(x =>
                {
                    var b = x.Bounds;
                    b.Top = new_position.Y;
                    b.Bottom = x.Bounds.Bottom;
                    return b;
                });

            // 新しく形成される領域の幅をチェック
            if (!new_bounds_top_area.Concat(new_bounds_bottom_area).All(IsValidAreaSize))
            {
                return;
            }

            this.grabbed_separator_.Position = new_position;

            top_side_areas.Zip(new_bounds_top_area).ForEach(x => x.Item1.Bounds = x.Item2);

            bottom_side_areas.Zip(new_bounds_bottom_area).ForEach(x => x.Item1.Bounds = x.Item2);

            top_separators.ForEach(x =>
            {
                x.Length = new_position.Y - x.Position.Y;
            });

            bottom_separators.ForEach(x =>
            {
                x.Position = x.Position with { Y = new_position.Y };
            });
        }

        // Raised after an accepted step in either orientation; rejected steps return before
        // reaching here.
        this.NotifyStateChanged();
    }

    /// <summary>
    /// セパレータのドラッグが終了
    /// </summary>
    void SeparatorDragCompleted()
    {
        // Clears the drag state, then rebuilds the separators from the final area bounds, so
        // grouping and lengths are recomputed from scratch.
        this.grabbed_separator_ = null;
        this.snapable_separators_ = new List<Separator>();
        this.SetupSeparators();
        this.UpdateCurrentCursor();
        this.NotifyStateChanged();
    }

    /// <summary>
    /// 対象のセパレータに吸着するセパレータを探す
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    IEnumerable<Separator> FindSnapableSeparators(Separator target)
    {
        // Candidates are other vertical separators that end exactly at the target's top Y or start
        // exactly at its bottom Y. For a target at (100, 200) with length 100, a separator at
        // (130, 0) with length 200 ends at Y = 200 and qualifies.
        if (target.Orientation == SeparatorOrientation.Vertical)
        {
            return this.Separators_.Where(x => x.Orientation == SeparatorOrientation.Vertical &&
            (x.Position.Y + x.Length == target.Position.Y || x.Position.Y == target.Position.Y + target.Length));
        }
        else if (target.Orientation == SeparatorOrientation.Horizontal)
        {
            // The horizontal case mirrors this: horizontal separators ending at the target's left
            // X or starting at its right X.
            return this.Separators_.Where(x => x.Orientation == SeparatorOrientation.Horizontal &&
            (x.Position.X + x.Length == target.Position.X || x.Position.X == target.Position.X + target.Length));
        }

        return Enumerable.Empty<Separator>();
    }
    #endregion

    #region セパレータ削除
    /// <summary>
    /// フォーカスしているセパレータを削除する
    /// </summary>
    void RemoveSeparator()
    {
        var target = FindFocusedSeparator();

        if (target != null)
        {
            // Merging the separator's related areas removes the shared edge that defined it. If no
            // separator is hovered, only the rebuild runs.
            this.MergeAreas(target.RelatedArea);
        }

        this.SetupSeparators();
    }
    #endregion

    /// <summary>
    /// 指定されたエリアを結合する
    /// </summary>
    /// <param name="areas"></param>
    void MergeAreas(IEnumerable<Area> areas)
    {
        Area? new_area = null;

        var area_list = areas.ToList();

        // The bounding box of the areas being merged can overlap other areas, for example when the
        // related areas form an L shape. Overlapping areas are pulled in and the box is recomputed
        // until it overlaps no other area, which keeps the merged result rectangular.
        while (true)
        {
            // 外接する矩形を計算する
            var x = area_list.Min(x => x.Bounds.Left);
            var r = area_list.Max(x => x.Bounds.Right);
            var y = area_list.Min(x => x.Bounds.Top);
            var b = area_list.Max(x => x.Bounds.Bottom);

            new_area = new Area(new Wmg.Rect() { Left = x, Right = r, Top = y, Bottom = b });

            // Areas already in the list are excluded, so each pass adds only new ones, and the
            // loop ends once the box covers no other area.
            var crossing_areas = this.Areas_.Except(area_list).Where(x =>
            {
                var intersects = new_area.Bounds.Intersect(x.Bounds);

                return !intersects.IsEmpty;
            }).ToList();

            if (crossing_areas.Count == 0)
            {
                break;
            }
            else
            {
                area_list.AddRange(crossing_areas);
            }
        }

        // The index is taken before removal, and every removed area sits at or after it, so
        // inserting there puts the merged area where the earliest merged one was.
        var insert_index = area_list.Select(x => this.Areas_.IndexOf(x)).Min();

        area_list.ForEach(x =>
        {
            this.Areas_.Remove(x);
        });

        this.Areas_.Insert(insert_index, new_area);
    }

    void UpdateCurrentCursor()
    {
        // A grabbed separator wins over hovering, so the resize cursor persists during a drag.
        // With neither, the cursor is normal.
        this.CurrentCursorType = (this.grabbed_separator_?.Orientation ?? this.FindFocusedSeparator()?.Orientation) switch
        {
            SeparatorOrientation.Vertical => CursorType.LeftRightResizer,
            SeparatorOrientation.Horizontal => CursorType.UpDownResizer,
            null => CursorType.Normal
        };
    }

    void NotifyStateChanged()
    {
        this.StateChanged?.Invoke(this, EventArgs.Empty);
    }
    #region target platform のイベントの通知

    /// <summary>
    /// Routes through the PointerLocation setter, which updates the cursor and the preview and then
    /// notifies.
    /// </summary>
    public void OnPointerMoved(Point position)
    {
        PointerLocation = position;
    }

    public void OnPointerPressed(Point position)
    {
        // Only records the position. OnDragStarted reads it to choose the separator.
        this.pointer_pressed_position_ = position;
    }

    public void OnDragStarted()
    {
        this.SeparatorDragStarted();
    }

    /// <summary>
    /// The offset is added to the recorded press point, so it must be measured from the press
    /// position, not from the previous update.
    /// </summary>
    public void OnDragUpdated(Point delta)
    {
        this.SeparatorDragUpdated(delta);
    }

    public void OnDragCompleted()
    {
        this.SeparatorDragCompleted();
    }
    #endregion
}

#region 拡張メソッド
/// <summary>
/// Adds ForEach for any sequence and is used here on the results of Zip. Calls on a List&lt;T&gt;
/// bind to List&lt;T&gt;.ForEach instead, because C# prefers instance methods over extension
/// methods.
/// </summary>
internal static class LinqExtensions
{
    /// <summary>
    /// 追加のメソッド
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="a"></param>
    /// <param name="act"></param>
    public static void ForEach<T>(this IEnumerable<T> a, Action<T> act)
    {
        // Enumerates immediately, so a deferred query such as Zip runs at this call, and each
        // action is applied in sequence order.
        foreach (var item in a)
        {
            act(item);
        }
    }
}
#endregion
