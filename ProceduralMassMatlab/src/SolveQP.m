function [x, fval, exitflag] = SolveQP(X0, OP, OQ, IQ, IR, II, EQ, ER, EI)
% SolveQP  Minimises 1/2*x'*OP*x + OQ*x subject to
%   IQ{k}*x(II{k}) + IR{k} <= 0  and  EQ{k}*x(EI{k}) + ER{k} = 0,
% with 1-by-k cells of coefficient rows, constants and 1-based (int32) indices.
% x is a cell of scalars, one per variable; exitflag is 1 when solved, 0 when the
% iteration limit stopped it, -2 when the constraints are infeasible, -3 otherwise.
n = numel(X0);
[Ain, bin] = Assemble(IQ, IR, II, n);
[Aeq, beq] = Assemble(EQ, ER, EI, n);
% The largest amount by which x breaks a row, inequality or equality, dropped or kept.
Violation = @(x) max([0; Ain * x - bin; abs(Aeq * x - beq)]);
% Like quadprog, dependent equalities (a shared side stated from both shapes) are dropped:
% Octave's qp needs a full row rank, so only an independent subset of the rows is passed on.
[Aqp, bqp] = deal(Aeq, beq);
if ~isempty(Aeq)
  [~, R, p] = qr(Aeq', 0);
  keep = sort(p(abs(diag(R)) > 1e-6 * abs(R(1, 1))));
  Aqp = Aeq(keep, :);
  bqp = beq(keep);
end
% Where X0 breaks a row, qp looks for a start itself by an LP over a null-space basis of the equalities:
% that LP is scaled so badly (entries down to 1e-17) that glpk loops on it for ever ("numerical instability")
% or hands back a start that breaks rows. The start is found here by glpk on the rows themselves instead;
% where it finds none, no point meets them.
x0 = X0(:);
feasible = true;
if Violation(x0) > 1e-8
  [x0, ~, ~, lp] = glpk(zeros(n, 1), [Ain; Aeq], [bin; beq], -Inf(n, 1), [], [repmat('U', rows(Ain), 1); repmat('S', rows(Aeq), 1)]);
  feasible = lp.status == 5;
end
if feasible
  [xs, fval, info] = qp(x0, OP, OQ(:), Aqp, bqp, [], [], [], Ain, bin);
else
  [xs, fval, info] = deal(X0(:), 0.5 * X0(:)' * OP * X0(:) + OQ(:)' * X0(:), struct('info', 6));
end
% qp misses some infeasible problems (with a single inequality its feasibility test always
% passes) and never sees a dropped row, so all the constraints are checked at the point it returns.
violation = Violation(xs);
if violation > 1e-6 || info.info == 6
  exitflag = -2;
elseif info.info == 0 || info.info == 1
  exitflag = 1;
elseif info.info == 3
  exitflag = 0;
else
  exitflag = -3;
end
x = num2cell(xs');
end

function [A, b] = Assemble(Q, R, I, n)
% Rows A*x and right sides b of the constraints Q{k}*x(I{k}) + R{k} (compared with 0).
A = zeros(numel(Q), n);
b = zeros(numel(Q), 1);
for k = 1:numel(Q)
  A(k, :) = accumarray(double(I{k}(:)), Q{k}(:), [n 1])';
  b(k) = -R{k};
end
end
