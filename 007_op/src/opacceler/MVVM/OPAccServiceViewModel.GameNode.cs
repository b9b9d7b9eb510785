/*
 * Chooses the acceleration node for the current game. It first settles the area from the saved
 * history or the game's first area, then fetches that area's nodes and stores any auxiliary DL, CF
 * and SI nodes that come back with an IP. Finally it picks the main node: it keeps an existing
 * selection, or uses the history node when history is preferred, or picks a random node or the one
 * with the lowest delay. It returns true once a node is kept or chosen, and false when the fetch
 * fails, the node list is empty or an exception is logged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using op.MVVM;
using op.MVVM.Model;
using opaccelerlib.Extension;
using opaccelerlib.NetService.Model;
using System;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace opacceler.MVVM
{
    public partial class OPAccServiceViewModel : ObservableObject
    {
        private async Task<bool> RefreshGameNode(bool random_select_node = false)
        {
            try
            {
                var historyNode = ViewModelLocator.GameNodeVM.GetPcGameLastNode(CurrentAccGame);
                var localGame = ViewModelLocator.LocalGameVM.GetLocalGameInfo(CurrentAccGame?.ID.ToString());
                // The area is resolved only when none is set yet, so an area chosen earlier is
                // reused on later refreshes.
                if (string.IsNullOrWhiteSpace(CurrentAccArea))
                {
                    // Either AccNodeMode being 1 or the game's own PriorityHistoryNode flag sends
                    // the choice to the history area; the same test is repeated for the node
                    // further down.
                    if(ViewModelLocator.AppSettingVM.AccNodeMode == 1 ||localGame.PriorityHistoryNode)
                    {
                        if(historyNode != null&&!historyNode.Area.IsNullOrWhiteSpace())
                        {
                            CurrentAccArea = historyNode.Area;
                            Serilog.Log.Logger.Information($"use history mode  acc game history area ->{CurrentAccArea}");
                        }
                        else
                        {
                            // First() throws on an empty area list, and that exception ends in the
                            // catch below, so the method returns false.
                            CurrentAccArea = CurrentAccGame.GetAreasInfo().First().Area;
                            Serilog.Log.Logger.Information($"acc game history area is null,use default area->{CurrentAccArea}");
                        }
                    }
                    else
                    {
                        CurrentAccArea = CurrentAccGame.GetAreasInfo().First().Area;
                        Serilog.Log.Logger.Information($"acc node area is null,use default area->{CurrentAccArea}");
                    }
                    
                }
                var ret = await ViewModelLocator.GameNodeVM.GetPcGameNodes(CurrentAccGame, CurrentAccArea);
                if (!ret.IsSuccess)
                {
                    Serilog.Log.Error(ret.Msg);
                    return false;
                }
                else
                {
                    Serilog.Log.Logger.Information("acc get node successful");
                }

                // When DLNode is null the ?. chain gives null and ?? turns it into false, so a
                // missing or IP-less node leaves the stored value unchanged; the same holds for
                // the CF and SI nodes below.
                if (!ret.DLNode?.IP.IsNullOrWhiteSpace() ?? false)
                {
                    CurrentDLNodeInfo = ret.DLNode;
                    Serilog.Log.Logger.Information($"found dl node ->{CurrentDLNodeInfo.IP.FormatIP()}:{CurrentDLNodeInfo.Port}");
                }

                if (!ret.CFNode?.IP.IsNullOrWhiteSpace() ?? false)
                {
                    CurrentCfDownloadNodeInfo = ret.CFNode;
                    Serilog.Log.Logger.Information($"found cf dl node ->{CurrentCfDownloadNodeInfo.IP.FormatIP()}:{CurrentCfDownloadNodeInfo.Port}");
                }
                if (!ret.SINode?.IP.IsNullOrWhiteSpace() ?? false)
                {
                    CurrentSNNodeInfo = ret.SINode;
                    Serilog.Log.Logger.Information($"found si node ->{CurrentSNNodeInfo.IP.FormatIP()}:{CurrentSNNodeInfo.Port}");
                }

                // The auxiliary nodes above are kept even when this check aborts because the main
                // list is empty.
                if (ret.Nodes.Count <= 0)
                {
                    Serilog.Log.Logger.Warning("get acc node count = 0");
                    return false;
                }
                // Wraps the server nodes in local entries that carry a Delay for the current mode
                // type; the ordering and history lookup below work on these entries.
                var nodes = ViewModelLocator.GameNodeVM.GetLocalNode(ret.Nodes, (int)CurrentAccMode.Type, true);

                // An existing selection is swapped for the server's copy with the same ID, so its
                // fields stay current. If that ID is gone, the old object stays selected and the
                // method still returns true, skipping the history, random and delay choices.
                if (CurrentNodeInfo != null)
                {
                    var find_current =
                        ret.Nodes.Find(x => x.ID == CurrentNodeInfo.ID);
                    if (find_current != null)
                    {
                        Serilog.Log.Logger.Information($"user select node ->  {find_current.IP.FormatIP()}:{find_current.Port} alias-> {find_current.Alias}");
                        CurrentNodeInfo = find_current;
                    }
                    else
                    {
                        Serilog.Log.Logger.Warning($"user current select node remove->  {CurrentNodeInfo?.IP.FormatIP()}:{CurrentNodeInfo?.Port} alias-> {CurrentNodeInfo?.Alias}");
                    }

                    return true;
                }

                nodes.ForEach(node =>
                {
                    Serilog.Log.Logger.Information($"alias-> {node.GameNodeInfo.Alias} ip->{node.GameNodeInfo.IP.FormatIP()}:{node.GameNodeInfo.Port} delay-> {node.Delay}");
                });

                if (ViewModelLocator.AppSettingVM.AccNodeMode == 1 || localGame.PriorityHistoryNode)
                { 
                    // The history node matches on GameNodeID against the fetched list; a node no
                    // longer offered falls through to the random or delay choice.
                    if(nodes!=null&&historyNode!=null&&nodes.Any(x=>x.GameNodeInfo.ID==historyNode.GameNodeID))
                    {
                        var cnode = nodes.First(x => x.GameNodeInfo.ID == historyNode.GameNodeID);
                        CurrentNodeInfo = cnode.GameNodeInfo;
                        Serilog.Log.Logger.Information($"found history node current node->{CurrentNodeInfo?.IP.FormatIP()}:{CurrentNodeInfo?.Port}  history node -> {cnode.GameNodeInfo?.IP.FormatIP()}:{cnode.GameNodeInfo?.Port} ");
                        return true;
                    }
                }


                if (random_select_node)
                {
                    var count = nodes.Count;
                    var randomNumber = new byte[4];
                    using (var rng = RandomNumberGenerator.Create())
                    {
                        rng.GetBytes(randomNumber);
                    }
                    // Four random bytes become an int whose absolute value is reduced modulo the
                    // node count; for example, a value of 7 with 3 nodes gives index 1.
                    var index = Math.Abs(BitConverter.ToInt32(randomNumber, 0)) % count;
                    CurrentNodeInfo = nodes[index].GameNodeInfo;
                    Serilog.Log.Logger.Information($"random node  index->{index} {CurrentNodeInfo.IP.FormatIP()}:{CurrentNodeInfo.Port}");
                }
                else
                {
                    // OrderBy is stable, so among equal delays the node listed first wins.
                    CurrentNodeInfo = nodes.OrderBy(x => x.Delay).First().GameNodeInfo;
                }


                return true;
            }
            catch (Exception e)
            {
                // After logging, control falls through to the false return below.
                Serilog.Log.Logger.Error(e, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }

            return false;
        }
    }
}
